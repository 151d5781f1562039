// Missing part of the device wizard (021), written from its pages: one page of a WizardForm.
// A page goes active when shown; Back and Next ask it for the Name of the page to go to.
using System.Windows.Forms;

namespace SolriDor.Wizard
{
    /// <summary>
    /// One page of a wizard, held in the wizard's Controls.
    /// </summary>
    public class WizardPage : UserControl
    {
        /// <summary>The wizard that holds this page.</summary>
        public WizardForm Wizard
        {
            get { return Parent as WizardForm; }
        }

        /// <summary>
        /// Called when the page is shown. False when the page is not in a wizard.
        /// </summary>
        public virtual bool OnSetActive()
        {
            return Wizard != null;
        }

        /// <summary>
        /// Name of the page Next goes to: by default the next page added to the wizard.
        /// Null stays on this page.
        /// </summary>
        public virtual string OnWizardNext()
        {
            return Wizard.NextPageName(this);
        }

        /// <summary>
        /// Name of the page Back goes to: by default the page shown before this one.
        /// Null stays on this page.
        /// </summary>
        public virtual string OnWizardBack()
        {
            return Wizard.PreviousPageName;
        }

        /// <summary>True lets the wizard close on Finish.</summary>
        public virtual bool OnWizardFinish()
        {
            return true;
        }

        /// <summary>Clears what was typed on the page.</summary>
        public virtual void Reset()
        {
            foreach (Control control in Controls)
            {
                if (control is TextBox)
                {
                    control.Text = "";
                }
            }
        }
    }
}
