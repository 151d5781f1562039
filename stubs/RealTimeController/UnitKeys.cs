// Stand-in for the keys a user presses at the panoramic unit itself, as a small window: READY on
// the unit's touch panel (the program that shows the window says what a press sends, e.g. the
// touch-panel stand-in's "$UserAction=PressRFI" to the control-module manager) and the exposure
// switch, the hand switch wired to the real-time controller, pressed while its button is held
// down.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolriDor.Stubs
{
    public class UnitKeys : Form
    {
        public UnitKeys(RealTimeControllerStandIn controller, Action ready)
        {
            Text = "Unit keys";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(1130, 20);
            ClientSize = new Size(140, 100);
            Button readyKey = new Button { Text = "READY", Bounds = new Rectangle(10, 10, 120, 35) };
            readyKey.Click += (sender, args) => ready();
            Button exposureSwitch = new Button { Text = "Exposure switch", Bounds = new Rectangle(10, 55, 120, 35) };
            exposureSwitch.MouseDown += (sender, args) => controller.ExposureSwitch = true;
            exposureSwitch.MouseUp += (sender, args) => controller.ExposureSwitch = false;
            Controls.Add(readyKey);
            Controls.Add(exposureSwitch);
        }
    }
}
