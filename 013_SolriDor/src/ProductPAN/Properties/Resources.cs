using System.Drawing;
using System.Reflection;

namespace SolriDor.PanServer.Properties
{
    /// <summary>
    /// The PAN server's resources: the demo image shown in demo mode (a blank placeholder, the
    /// product's image is not in the repository). The L/R orientation markers are read as
    /// streams (SolriDor.PanServer.Resources.L.tif, R.tif).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap DemoImage
        {
            get { return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("SolriDor.PanServer.Resources.DemoImage.png")); }
        }
    }
}
