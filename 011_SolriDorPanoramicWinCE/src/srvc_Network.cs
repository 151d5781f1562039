using System.Windows.Forms;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// Service page for ServiceProcedure.Network: shows what the controller reports for the network check.
    /// Finish tells the control module and returns to the service screen.
    /// </summary>
    public class srvc_Network : srvc_ProcedurePage
    {
        public srvc_Network() : base("srvc_Network", "Network", ServiceProcedure.Network)
        {
        }

        public srvc_Network(Control parent, DockStyle style) : this()
        {
            Parent = parent;
            Dock = style;
        }
    }
}
