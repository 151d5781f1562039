using System;
using System.Diagnostics.CodeAnalysis;

namespace SolriDor.Wizard
{
    /// <summary>
    ///     Determines which of the AbstractExportWizard's NavigationButtons are 
    ///     visible or has focus.
    /// </summary>
    [Flags]
    [SuppressMessage("Microsoft.Naming", "CA1714:FlagsEnumsShouldHavePluralNames")]
    public enum WizardButton
   {
             /// <summary>
        /// No buttons are visible.
        /// </summary>
        None = 0,

        /// <summary>
        /// Back button is visible.
        /// </summary>
        Back = 1 << 0,

        /// <summary>
        /// Next Button is Active
        /// </summary>
        Next = 1 << 1,

        /// <summary>
        /// Finish Button is Active
        /// </summary>
        Finish = 1 << 2,

        /// <summary>
        /// Finish Button is Visible but not Active
        /// </summary>
        DisabledFinish = 1 << 3,

        /// <summary>
        /// Cancel is Visible
        /// </summary>
        Cancel = 1 << 4,    

    }
}
