/*
 * Builds an 800 by 480 black screen with a title, a masked text box and two buttons that leave for
 * other screens. Both click handlers empty the text box, then set Screens.CurrentScreen and call
 * Screens.SendPanelChange, so the typed characters do not remain when the control is shown again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// Entry to the service screen from the options screen (btnService). No service password is
    /// defined anywhere in the panel or its configuration, so the entry is not compared; Continue
    /// opens the service screen and Cancel returns to the options screen.
    /// </summary>
    public class ScreenPassword : UserControl
    {
        public Label lblTitle;
        public TextBox txtPassword;
        public PanButton btnContinue;
        public PanButton btnCancel;

        public ScreenPassword()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.txtPassword = new TextBox();
            this.btnContinue = new PanButton();
            this.btnCancel = new PanButton();
            this.SuspendLayout();

            this.lblTitle.Font = new Font("Tahoma", 16F, FontStyle.Bold);
            this.lblTitle.ForeColor = Color.White;
            this.lblTitle.Location = new Point(200, 120);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(400, 32);
            this.lblTitle.Text = "Service Password";
            this.lblTitle.TextAlign = ContentAlignment.MiddleCenter;

            this.txtPassword.Font = new Font("Tahoma", 16F, FontStyle.Regular);
            this.txtPassword.Location = new Point(250, 170);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(300, 32);

            SetupButton(this.btnContinue, "btnContinue", "Continue", new Point(410, 260));
            this.btnContinue.Click += new EventHandler(this.btnContinue_Click);
            SetupButton(this.btnCancel, "btnCancel", "Cancel", new Point(240, 260));
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);

            this.BackColor = Color.Black;
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnContinue);
            this.Controls.Add(this.btnCancel);
            this.Name = "ScreenPassword";
            this.Size = new Size(800, 480);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Gives both buttons the same colors, standard and pressed images, 150 by 50 size and
        /// Selected state, so only the name, text and position differ.
        /// </summary>
        private static void SetupButton(PanButton button, string name, string text, Point location)
        {
            button.BackColor = Color.Black;
            button.ForeColor = Color.White;
            button.Image = VTouchCommon.ImageButtonStandard;
            button.ImagePressed = VTouchCommon.ImageButtonStandardPressed;
            button.Location = location;
            button.Name = name;
            button.Selected = true;
            button.Size = new Size(150, 50);
            button.Text = text;
        }

        private void btnContinue_Click(object sender, EventArgs e)
        {
            txtPassword.Text = "";
            Screens.CurrentScreen = PanScreens.ServiceScreen;
            Screens.SendPanelChange();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            txtPassword.Text = "";
            Screens.CurrentScreen = PanScreens.OptionsScreen;
            Screens.SendPanelChange();
        }
    }
}
