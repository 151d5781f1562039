using System.Windows.Forms;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// Service page for ServiceProcedure.ExposureKey: shows what the controller reports while the exposure keys are tested.
    /// Finish tells the control module and returns to the service screen.
    /// </summary>
    public class srvc_ExposureKeys : srvc_ProcedurePage
    {
        public srvc_ExposureKeys() : base("srvc_ExposureKeys", "Exposure Keys", ServiceProcedure.ExposureKey)
        {
        }

        public srvc_ExposureKeys(Control parent, DockStyle style) : this()
        {
            Parent = parent;
            Dock = style;
        }
    }
}
