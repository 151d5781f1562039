/*
 * Shows a modal, always-on-top notification: callers set its severity caption, button set, text
 * and picture through UpdateMessage, then open and close it across threads with ShowMessage and
 * HideMessage. ShowMessage and HideMessage queue work onto the form's own thread with BeginInvoke,
 * and ShowForm opens the form with ShowDialog. A button click stores the answer in MessageResult,
 * tells the control module that the notification was dismissed, and closes the form. Level and
 * button choices are cached in fields so that repeat updates only redraw what changed. The
 * borderless form can be dragged by its title area and panels through the shared drag state.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using SolriDor.Panoramic.ControlModuleManager;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.WinCE
{
    public partial class FormMessage : Form
    {
        #region EnumDeclarations
        public enum MessageImage { EmergencySwitch, PanColumn, PanOverheadArm, PanPatientTable, PanPEP, PanSensor, PanTouchScreen, PanTubeHead, Workstation };
        /// <summary>
        /// Information and Unknown both fall to the default caption in UpdateMessage: "MESSAGE" on
        /// SteelBlue.
        /// </summary>
        public enum MessageLevel { Unknown = -1, Information = 0, System = 1, Warning = 2, Critical = 3 };
        #endregion

        /// <summary>
        /// Compared with each incoming level so captions are only rebuilt on change; a first call
        /// with Unknown leaves the designer's caption in place.
        /// </summary>
        private MessageLevel formMessageLevel = MessageLevel.Unknown; // Start out unknown
        /// <summary>
        /// No MessageBoxButtons member has the value -100, so the first UpdateMessage call always
        /// runs the panel-selection branch.
        /// </summary>
        private MessageBoxButtons formMessageButtons = (MessageBoxButtons)(-100);
        public DialogResult MessageResult { get; private set; }

        /// <summary>
        /// Vertical midpoint that label1 is centred on after each resize of the message text; fixed
        /// once in the constructor.
        /// </summary>
        private int labelCenterY = 0;

        /// <summary>
        /// Each picture is decoded once in the constructor and reused by UpdateMessageImage.
        /// </summary>
        private Bitmap imgPanSensor;
        private Bitmap imgPanColumn;
        private Bitmap imgPanPatientTable;
        private Bitmap imgPanOverheadArm;
        private Bitmap imgPanPEP;
        private Bitmap imgPanTubeHead;
        private Bitmap imgWorkstation;
        private Bitmap imgEmergencySwitch;

        public FormMessage()
        {
            // Init designer variables 
            InitializeComponent();

            // Init emulator variables
            this.SuspendLayout();//(bug: dragging) prevents problems with initial repositioning, forces one-time repositioning for resize

            // Set after InitializeComponent, so these values override the position and size
            // applied from the resources.
            this.Location = new System.Drawing.Point(33, 70); //place our emulator form at the correct place on the parent screen
            this.Size = new System.Drawing.Size(600, 259); //set our window to its content size (for now)

            this.ResumeLayout();

            // Init gui
            MessageResult = DialogResult.None;
            // Taken after layout is resumed, so it reflects the button's final position.
            labelCenterY = panbuttonMessageCenter.Top + panbuttonMessageCenter.Height / 2;

            // Load images
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            // Manifest resource names are this prefix plus the file name, so each image below must
            // be embedded under exactly that name.
            string modulename = "SolriDor.Panoramic.ModuleEmulator.Resources."; // The directory where the resources are located inside the module
            imgPanColumn = new Bitmap(myAssembly.GetManifestResourceStream(modulename + "PanColumn.jpg"));
            imgPanOverheadArm = new Bitmap(myAssembly.GetManifestResourceStream(modulename + "PanOverheadArm.jpg"));
            imgPanPatientTable = new Bitmap(myAssembly.GetManifestResourceStream(modulename + "PanPatientTable.jpg"));
            imgPanSensor = new Bitmap(myAssembly.GetManifestResourceStream(modulename + "PanSensor.jpg"));
            imgPanTubeHead = new Bitmap(myAssembly.GetManifestResourceStream(modulename + "PanTubeHead.jpg"));
            imgWorkstation = new Bitmap(myAssembly.GetManifestResourceStream(modulename + "Workstation.jpg"));
            imgPanPEP = new Bitmap(myAssembly.GetManifestResourceStream(modulename + "PanPEP.jpg"));
            imgEmergencySwitch = new Bitmap(myAssembly.GetManifestResourceStream(modulename + "EmergencySwitch.jpg"));
        }


        #region ButtonEventHandlers
        private void btnOK_Click(object sender, EventArgs e)
        {
            // A failure is logged and not rethrown; if it happens before CloseForm runs, the form
            // stays open with MessageResult already set.
            try
            {
                // Set before closing so that a caller reading MessageResult after ShowDialog
                // returns sees the answer.
                MessageResult = DialogResult.OK;
                CloseAndReturn();
            }
            catch (Exception ex)
            {
                ModuleLog.ReportError("Button Event Error:", ex);
            }
        }

        private void btnYes_Click(object sender, EventArgs e)
        {
            try
            {
                MessageResult = DialogResult.Yes;
                CloseAndReturn();
            }
            catch (Exception ex)
            {
                ModuleLog.ReportError("Button Event Error:", ex);
            }
        }

        private void btnNo_Click(object sender, EventArgs e)
        {
            try
            {
                MessageResult = DialogResult.No;
                CloseAndReturn();
            }
            catch (Exception ex)
            {
                ModuleLog.ReportError("Button Event Error:", ex);
            }
        }

        #endregion

        private void btn_OKCancel_OK_Click(object sender, EventArgs e)
        {
            try
            {
                MessageResult = DialogResult.OK;
                CloseAndReturn();
            }
            catch (Exception ex)
            {
                ModuleLog.ReportError("Button Event Error:", ex);
            }
        }

        private void btn_OKCancel_Cancel_Click(object sender, EventArgs e)
        {
            try
            {
                MessageResult = DialogResult.Cancel;
                CloseAndReturn();
            }
            catch (Exception ex)
            {
                ModuleLog.ReportError("Button Event Error:", ex);
            }
        }

        private void panbuttonMessageCenter_Click(object sender, EventArgs e)
        {
            // Switches the screen to the message center before closing; this path also sends the
            // dismissal signals through CloseAndReturn.
            Screens.CurrentScreen = PanScreens.MessageCenter;
            Screens.SendPanelChange();
            CloseAndReturn();
        }

        public void UpdateMessageImage(MessageImage image)
        {
            switch (image)
            {
                case MessageImage.EmergencySwitch:
                    pbMessageImage.Image = imgEmergencySwitch;
                    break;
                case MessageImage.PanColumn:
                    pbMessageImage.Image = imgPanColumn;
                    break;
                case MessageImage.PanOverheadArm:
                    pbMessageImage.Image = imgPanOverheadArm;
                    break;
                case MessageImage.PanPatientTable:
                    pbMessageImage.Image = imgPanPatientTable;
                    break;
                case MessageImage.PanPEP:
                    pbMessageImage.Image = imgPanPEP;
                    break;
                case MessageImage.PanSensor:
                    pbMessageImage.Image = imgPanSensor;
                    break;
                // Uses the tube head picture.
                case MessageImage.PanTouchScreen:
                    pbMessageImage.Image = imgPanTubeHead;
                    break;
                case MessageImage.PanTubeHead:
                    pbMessageImage.Image = imgPanTubeHead;
                    break;
                case MessageImage.Workstation:
                    pbMessageImage.Image = imgWorkstation;
                    break;
                // Reached only for values outside the enum, for example a cast integer, and clears
                // the picture.
                default:
                    pbMessageImage.Image = null;
                    break;
            }

            pbMessageImage.Invalidate();
        }

        public void UpdateMessage(FormMessage.MessageLevel level, MessageBoxButtons buttons, string message)
        {
            UpdateMessage(level, buttons, message, MessageImage.Workstation);
        }

        public void UpdateMessage(FormMessage.MessageLevel level, MessageBoxButtons buttons, string message, MessageImage image)
        {
            // Cleared on every update so an answer to the previous message is not read as an
            // answer to this one.
            MessageResult = DialogResult.None;

            if (formMessageLevel != level)
            {
                formMessageLevel = level;

                switch (formMessageLevel)
                {
                    // Caption label and title strip get the same colour so the header reads as one
                    // band.
                    case MessageLevel.Warning:
                        lbCaption.BackColor = System.Drawing.Color.Gold;
                        pbTitleArea.BackColor = System.Drawing.Color.Gold;
                        lbCaption.Text = "WARNING";
                        break;
                    case MessageLevel.Critical:
                        lbCaption.BackColor = System.Drawing.Color.Red;
                        pbTitleArea.BackColor = System.Drawing.Color.Red;
                        lbCaption.Text = "CRITICAL";
                        break;
                    case MessageLevel.System:
                        lbCaption.BackColor = System.Drawing.Color.Green;
                        pbTitleArea.BackColor = System.Drawing.Color.Green;
                        lbCaption.Text = "SYSTEM";
                        break;
                    default:
                        lbCaption.BackColor = System.Drawing.Color.SteelBlue;
                        pbTitleArea.BackColor = System.Drawing.Color.SteelBlue;
                        lbCaption.Text = "MESSAGE";
                        break;
                }
            }

            if (formMessageButtons != buttons)
            {
                formMessageButtons = buttons;

                // All three panels are hidden first so exactly one is shown after the switch.
                pnlOK.Visible = false;
                pnlYesNo.Visible = false;
                pnlOKCancel.Visible = false;

                switch (formMessageButtons)
                {
                    case MessageBoxButtons.OK:
                        pnlOK.Visible = true;
                        break;
                    case MessageBoxButtons.YesNo:
                        pnlYesNo.Visible = true;
                        break;
                    case MessageBoxButtons.OKCancel:
                        pnlOKCancel.Visible = true;
                        break;
                    // Any other value, such as YesNoCancel, falls back to the single OK panel.
                    default:
                        pnlOK.Visible = true;
                        break;
                }
            }

            label1.Text = message;

            using (Graphics g = this.CreateGraphics())
            {
                SizeF size = g.MeasureString(label1.Text, label1.Font);
                // Number of wrapped lines is the one-line text width over the label width, rounded
                // up: 450 px of text in a 300 px label gives ceil(1.5) = 2.
                int lines = (int)Math.Ceiling(size.Width / label1.Width);
                // Example: a measured line height of 17.3 rounds to 18, times 2 lines gives 36 px.
                label1.Height = (int)Math.Ceiling(size.Height) * lines; // adjust for the number of lines we need using Math.ceiling
                // With labelCenterY = 100 and height 36, Top = 82, so the text block stays centred
                // on the same point whatever its length.
                label1.Top = labelCenterY - label1.Height / 2;
            }

            UpdateMessageImage(image);

            if (this.Visible == true)
            {
                // Repaints right away only when shown; a hidden form paints its new content when
                // ShowDialog opens it.
                Refresh();
            }
        } // UpdateMessage()

        public void UpdateMessage(FormMessage.MessageLevel level, MessageBoxButtons buttons, string message, RealTimeError rtcError)
        {
        }

        #region Pickable

        /// <summary>
        /// Pointer position inside the picked control, used as the anchor for moving the form.
        /// </summary>
        private Point _dragAt = Point.Empty;
        private bool _dragging = false;

        public void Pick(Control control, int x, int y)
        {
            _dragging = true;
            _dragAt = new Point(x, y);
            // Capturing the mouse keeps MouseMove and MouseUp coming to this control even when the
            // pointer leaves it during a fast drag.
            control.Capture = true;
        }

        public void Drop(Control control)
        {
            _dragging = false;
            control.Capture = false;
        }

        #endregion

        #region ShowHideMessage

        /// <summary>
        /// Parameterless delegate that wraps the lambdas queued with BeginInvoke.
        /// </summary>
        private delegate void MethodInvoker();

        public void ShowMessage()
        {
            if (this.Visible == false)
            {
                // Queued instead of called directly so ShowDialog runs on the form's own thread;
                // ShowMessage returns at once instead of waiting for the modal dialog.
                BeginInvoke(new MethodInvoker(() => { ShowForm(); }));
            }
        }

        private void ShowForm()
        {
            // Checked again because the form may have become visible between queueing and running.
            if (this.Visible == false)
            {
                ShowDialog(); //this entry point enables the form to be visible and respond to mouse events via the dragging control's Capture feature
            }
        }

        public void HideMessage()
        {
            if (this.Handle != null)
            {
                // Also queued on the form's thread; closing a form shown with ShowDialog ends that
                // dialog.
                BeginInvoke(new MethodInvoker(() => { CloseForm(); }));
            }
        }

        private void CloseForm()
        {
            // Skips Close when the form is already hidden, so repeated hide requests do nothing.
            if (this.Visible == true)
            {
                this.Close();
            }
        }

        private void CloseAndReturn()
        {
            // Messagebox) send message to module button click
            ControlModuleManager.CMManager.ControlModule.SendMessage("ModuleAction=NotificationClosed");

            // Both notifications to the control module go out before the form closes.
            ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.DismissNotification);
            CloseForm();
        }
        #endregion
        #region MouseHandlers

        // Mouse handler: dragging - using their 'out of the box' pickableTabButton implementation doesn't work in the emulator
        // its probably an overlaying control issue - so quick solution is to manually drag the form around
        private void panel1_MouseDown(object sender, MouseEventArgs e)
        {
            // The control under the pointer is captured, so the drag keeps working whether it
            // starts on the title strip or on a panel.
            Pick((Control)sender, e.X, e.Y);
        }

        private void panel1_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging)
            {
                // Mouse coordinates are relative to the control, which moves with the form: picked
                // at x = 10 and moved to x = 15, the form shifts 5 px right and the pointer is
                // back near x = 10 in control terms.
                this.Left = e.X + this.Left - _dragAt.X;
                this.Top = e.Y + this.Top - _dragAt.Y;
            }
            else
            {
                // While not dragging, the anchor follows the pointer; MouseDown still sets it
                // again through Pick.
                _dragAt = new Point(e.X, e.Y);
            }
        }

        private void panel1_MouseUp(object sender, MouseEventArgs e)
        {
            Drop((Control)sender);
        }
        #endregion
        #region Paints
        private void pnlOKCancel_Paint(object sender, PaintEventArgs e)
        {
            // Draws a one-pixel white separator along the top edge of the button panel.
            e.Graphics.DrawLine(new Pen(Color.White), 1, 1, pnlOKCancel.Width, 1);
        }

        private void pnlOK_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.DrawLine(new Pen(Color.White), 1, 1, pnlOK.Width, 1);
        }

        private void pnlYesNo_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.DrawLine(new Pen(Color.White), 1, 1, pnlYesNo.Width, 1);
        }

        #endregion
    }
}
