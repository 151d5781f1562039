// Missing page of the device wizard (021): AddNew_Device lists it among its pages, though no page goes to it; it leads from the model choice to the save of a USB device.
namespace SolriDor.Wizard
{
	/// <summary>
	/// AddNewUSB_Step2: a USB device is saved next.
	/// </summary>
	public class AddNewUSB_Step2 : SolriDor.Wizard.InformationWizardPage
	{
		/// <summary>
		///  User clicked Next.
		/// </summary>
		public override string OnWizardNext()
		{
			return "AddNew_StepSave";
		}

		/// <summary>
		///  User clicked Back.
		/// </summary>
		public override string OnWizardBack()
		{
			return "AddNew_Step2";
		}
	}//AddNewUSB_Step2(class)
}//SolriDor.Wizard(namespace)
