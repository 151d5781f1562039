// Missing page of the device wizard (021): the step between the new 500 unit's identity (AddNew_Step4) and its network settings (PageNetworkProperties_1, whose Back returns here).
namespace SolriDor.Wizard
{
	/// <summary>
	/// AddNew_Step5: tells that the unit's network settings come next.
	/// </summary>
	public class AddNew_Step5 : SolriDor.Wizard.InformationWizardPage
	{
		/// <summary>
		///  User clicked Next.
		/// </summary>
		public override string OnWizardNext()
		{
			return "PageNetworkProperties_1";
		}

		/// <summary>
		///  User clicked Back.
		/// </summary>
		public override string OnWizardBack()
		{
			return "AddNew_Step4";
		}
	}//AddNew_Step5(class)
}//SolriDor.Wizard(namespace)
