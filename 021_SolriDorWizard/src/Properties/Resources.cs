// Missing part of the device wizard (021): its resources, read by the pages' designer code. The
// background is a blank placeholder image embedded in the assembly.
using System.Drawing;
using System.Reflection;

namespace SolriDor.Wizard.Properties
{
    internal static class Resources
    {
        /// <summary>Background image of the wizard window and its pages.</summary>
        internal static Bitmap WizardBackground
        {
            get
            {
                return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("SolriDor.Wizard.Properties.WizardBackground.png"));
            }
        }
    }
}
