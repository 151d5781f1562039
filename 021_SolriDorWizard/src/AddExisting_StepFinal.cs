/*
 * Final wizard page that offers only Finish; finishing closes the device connection, waits two
 * seconds, then disposes the device.
 */
using System.Windows.Forms;

namespace SolriDor.Wizard
{
	public partial class AddExisting_StepFinal : ExteriorWizardPage
    {
        public AddExisting_StepFinal()
        {
            InitializeComponent();
        }

		public override bool OnSetActive()
		{
            if (!base.OnSetActive())
                return false;

            this.Wizard.SetWizardButtons(WizardButton.Finish);
			return true;
		}

        public override bool OnWizardFinish()
        {
            ((AddExisting_Device)Wizard).Mpse.DeviceClose();
            // This two-second pause blocks the UI thread before disposal.
            System.Threading.Thread.Sleep(2000);
            ((AddExisting_Device)Wizard).Mpse.Dispose();
            return true;
        }
    }
}
