/*
 * Builds a fixed 800x480 screen with four profile rows, each holding a name label, empty kV and mA
 * labels and a jaw shape control, plus a PAN/TMJ switch and a Close button. The value labels and
 * jaw controls are public fields that AddRow fills through its out parameters, so other code sets
 * their contents after construction. Close switches Screens to the options screen before it raises
 * OnProfilePropertiesClose, so handlers already see the new current screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// Shows the kV, mA and jaw shape of each patient size profile (PAN or TMJ, chosen with
    /// psPANTMJ). FormMain fills the labels from ModuleConfiguration.ProfileProperties; Close
    /// returns to the options screen and raises OnProfilePropertiesClose.
    /// </summary>
    public class ScreenProfileProperties : UserControl
    {
        public event EventHandler OnProfilePropertiesClose;

        public Label lblTitle;
        public Label lblkVTitle;
        public Label lblmATitle;
        public Label lblJawProfile;
        public PanSwitch psPANTMJ;
        public PanButton btnClose;

        public Label lblPedokV, lblPedomA, lblSmallAdultkV, lblSmallAdultmA;
        public Label lblAdultkV, lblAdultmA, lblLargeAdultkV, lblLargeAdultmA;
        public JawShapes jawShapePedo, jawShapeSmallAdult, jawShapeAdult, jawShapeLargeAdult;

        public ScreenProfileProperties()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.BackColor = Color.Black;
            this.Name = "ScreenProfileProperties";
            this.Size = new Size(800, 480);

            this.lblTitle = AddLabel("lblTitle", "Profile Properties", 20, 10, 400, 16F);
            this.lblkVTitle = AddLabel("lblkVTitle", "kV", 220, 80, 90, 12F);
            this.lblmATitle = AddLabel("lblmATitle", "mA", 320, 80, 90, 12F);
            this.lblJawProfile = AddLabel("lblJawProfile", "Jaw Profile", 430, 80, 194, 12F);

            AddRow("Pedo", 120, out lblPedokV, out lblPedomA, out jawShapePedo);
            AddRow("Small Adult", 190, out lblSmallAdultkV, out lblSmallAdultmA, out jawShapeSmallAdult);
            AddRow("Adult", 260, out lblAdultkV, out lblAdultmA, out jawShapeAdult);
            AddRow("Large Adult", 330, out lblLargeAdultkV, out lblLargeAdultmA, out jawShapeLargeAdult);

            this.psPANTMJ = new PanSwitch();
            this.psPANTMJ.BackColor = Color.Black;
            this.psPANTMJ.ForeColor = Color.SteelBlue;
            this.psPANTMJ.Location = new Point(640, 20);
            this.psPANTMJ.Name = "psPANTMJ";
            this.psPANTMJ.Size = new Size(150, 50);
            this.psPANTMJ.Text = "PAN";
            this.psPANTMJ.TextSecondary = "TMJ";
            this.psPANTMJ.TextSecondaryFont = new Font("Tahoma", 18F, FontStyle.Bold);
            this.Controls.Add(this.psPANTMJ);

            this.btnClose = new PanButton();
            this.btnClose.BackColor = Color.Black;
            this.btnClose.ForeColor = Color.White;
            this.btnClose.Image = VTouchCommon.ImageButtonStandard;
            this.btnClose.ImagePressed = VTouchCommon.ImageButtonStandardPressed;
            this.btnClose.Location = new Point(640, 416);
            this.btnClose.Name = "btnClose";
            this.btnClose.Selected = true;
            this.btnClose.Size = new Size(150, 52);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            this.Controls.Add(this.btnClose);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Every label gets bold white Tahoma at the given size and a height of 30 pixels, and is
        /// added to Controls before it is returned.
        /// </summary>
        private Label AddLabel(string name, string text, int x, int y, int width, float size)
        {
            Label label = new Label();
            label.Font = new Font("Tahoma", size, FontStyle.Bold);
            label.ForeColor = Color.White;
            label.Location = new Point(x, y);
            label.Name = name;
            label.Size = new Size(width, 30);
            label.Text = text;
            this.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// Control names are built from the profile with its spaces removed: "Small Adult" gives
        /// lblSmallAdult, lblSmallAdultkV, lblSmallAdultmA and jawShapeSmallAdult. The labels sit
        /// 14 pixels below the row's top, and the jaw control starts at that top.
        /// </summary>
        private void AddRow(string profile, int y, out Label kV, out Label mA, out JawShapes jaw)
        {
            string name = profile.Replace(" ", "");
            AddLabel("lbl" + name, profile, 20, y + 14, 190, 14F);
            kV = AddLabel("lbl" + name + "kV", "", 220, y + 14, 90, 14F);
            mA = AddLabel("lbl" + name + "mA", "", 320, y + 14, 90, 14F);
            jaw = new JawShapes();
            jaw.Location = new Point(430, y);
            jaw.Name = "jawShape" + name;
            this.Controls.Add(jaw);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Screens.CurrentScreen = PanScreens.OptionsScreen;
            Screens.SendPanelChange();
            if (OnProfilePropertiesClose != null)
                OnProfilePropertiesClose(this, EventArgs.Empty);
        }
    }
}
