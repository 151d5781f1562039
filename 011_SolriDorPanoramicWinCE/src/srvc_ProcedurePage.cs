/*
 * Builds a black 800x480 page with a title, a status line and a Finish button for one service
 * procedure, which is fixed at construction. StartProcedure, controller messages and service
 * messages all write to the same status label, so it shows whichever arrived last. Finish sends
 * ServiceFinishProcedure with the procedure's enum name to the control module, then fires a
 * FinishProcedure service message carrying the same procedure. When such a message reaches
 * OnServiceMessage, it sets the end text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SolriDor.Panoramic.ControlModuleManager;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// A service page that shows what the controller reports while its procedure runs: a title,
    /// the status line and Finish, which tells the control module and returns to the service
    /// screen. srvc_ExposureKeys, srvc_Network and srvc_TouchTest_1 are such pages.
    /// </summary>
    public class srvc_ProcedurePage : UserControl, IServiceScreen
    {
        /// <summary>
        /// Finish names this procedure twice: in the text sent to the control module and in the
        /// service message it fires.
        /// </summary>
        private readonly ServiceProcedure procedure;
        private Label lblTitle;
        /// <summary>
        /// The field is protected so that derived pages can write their own readings to the status
        /// line, as srvc_TouchTest_1 does with touch positions.
        /// </summary>
        protected Label lblStatus;
        protected PanButton panbuttonFinish;

        protected srvc_ProcedurePage(string name, string title, ServiceProcedure procedure)
        {
            this.procedure = procedure;
            this.SuspendLayout();
            this.BackColor = Color.Black;
            this.Name = name;
            this.Size = new Size(800, 480);

            this.lblTitle = new Label();
            this.lblTitle.Font = new Font("Tahoma", 16F, FontStyle.Bold);
            this.lblTitle.ForeColor = Color.White;
            this.lblTitle.Location = new Point(20, 10);
            this.lblTitle.Size = new Size(600, 32);
            this.lblTitle.Text = title;

            this.lblStatus = new Label();
            this.lblStatus.Font = new Font("Tahoma", 14F, FontStyle.Regular);
            this.lblStatus.ForeColor = Color.SteelBlue;
            this.lblStatus.Location = new Point(20, 416);
            this.lblStatus.Size = new Size(600, 52);

            this.panbuttonFinish = new PanButton();
            this.panbuttonFinish.BackColor = Color.Black;
            this.panbuttonFinish.ForeColor = Color.White;
            this.panbuttonFinish.Image = VTouchCommon.ImageButtonStandard;
            this.panbuttonFinish.ImagePressed = VTouchCommon.ImageButtonStandardPressed;
            this.panbuttonFinish.Location = new Point(660, 416);
            this.panbuttonFinish.Name = "panbuttonFinish";
            this.panbuttonFinish.Selected = true;
            this.panbuttonFinish.Size = new Size(130, 52);
            this.panbuttonFinish.Text = "Finish";
            this.panbuttonFinish.Click += new EventHandler(this.panbuttonFinish_Click);

            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.panbuttonFinish);

            this.ResumeLayout(false);
        }

        public void StartProcedure()
        {
            lblStatus.Text = Translator.GetString("SERVICE_STATUS_PROC_START");
        }

        private void panbuttonFinish_Click(object sender, EventArgs e)
        {
            // Concatenating an enum uses its name, so with TestTouch the text sent is
            // "ServiceFinishProcedure=TestTouch".
            CMManager.ControlModule.SendMessage("ServiceFinishProcedure=" + procedure);
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.FinishProcedure;
            args.Procedure = procedure;
            Service.FireServiceMessage(this, args);
        }

        public void OnStmServiceMessage(object sender, StmServiceMessageArgs args)
        {
            // Translator returns a code's name as its text, so the label shows the maintenance
            // code's enum name.
            lblStatus.Text = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
        }

        public void OnServiceMessage(object sender, ServiceMessageArgs args)
        {
            // Only FinishProcedure changes the status; any other command leaves it as it was.
            if (args.Command == ServiceCommand.FinishProcedure)
                lblStatus.Text = Translator.GetString("SERVICE_STATUS_PROC_END");
        }
    }
}
