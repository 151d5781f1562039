using System.Drawing;
using System.Windows.Forms;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// Service page for ServiceProcedure.TestTouch: each touch is marked where it lands and its position shown.
    /// Finish tells the control module and returns to the service screen.
    /// </summary>
    public class srvc_TouchTest_1 : srvc_ProcedurePage
    {
        public srvc_TouchTest_1() : base("srvc_TouchTest_1", "Touch Test", ServiceProcedure.TestTouch)
        {
            this.MouseDown += new MouseEventHandler(this.OnTouch);
        }

        public srvc_TouchTest_1(Control parent, DockStyle style) : this()
        {
            Parent = parent;
            Dock = style;
        }

        private void OnTouch(object sender, MouseEventArgs e)
        {
            using (Graphics g = CreateGraphics())
            {
                g.DrawLine(Pens.White, e.X - 10, e.Y, e.X + 10, e.Y);
                g.DrawLine(Pens.White, e.X, e.Y - 10, e.X, e.Y + 10);
            }
            lblStatus.Text = e.X + ", " + e.Y;
        }
    }
}
