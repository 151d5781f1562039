// Missing page of the device wizard (021), between MPSeAddNew_Step7_2 (the unit has stored its network settings) and MPSeAddNew_Step7_4 (which saves the device's configuration and resets the unit).
namespace SolriDor.Wizard
{
	/// <summary>
	/// MPSeAddNew_Step7_3: the unit took its settings; Next saves the device and restarts the unit.
	/// </summary>
	public class MPSeAddNew_Step7_3 : SolriDor.Wizard.InformationWizardPage
	{
		/// <summary>
		///  User clicked Next.
		/// </summary>
		public override string OnWizardNext()
		{
			// The 500 driver saves into an existing device file only, so a new device gets one first.
			CreateDeviceFile( ((AddNew_Device)this.Wizard).Mpse );
			((AddNew_Device)this.Wizard).ConfigFilePath = ((AddNew_Device)this.Wizard).Mpse.ConfigurationFilePath + ((AddNew_Device)this.Wizard).Mpse.Name + ".xml";
			return "MPSeAddNew_Step7_4";
		}

		/// <summary>
		///  User clicked Back.
		/// </summary>
		public override string OnWizardBack()
		{
			return "PageNetworkProperties_1";
		}

		/// <summary>
		/// Makes the device file that the 500 driver saves into, with the attributes its save
		/// writes back, unless the file is there already.
		/// </summary>
		public static void CreateDeviceFile( Product500.Product500Device device )
		{
			string filePath = device.ConfigurationFilePath + device.Name + ".xml";
			if( System.IO.File.Exists( filePath ) )
			{
				return;
			}
			System.IO.Directory.CreateDirectory( device.ConfigurationFilePath );
			System.Xml.XmlDocument doc = SolriDor.Common.XmlManager.CreateXmlDocument();
			System.Xml.XmlNode node = doc.AppendChild( doc.CreateElement( "Configuration" ) ).AppendChild( doc.CreateElement( "Device" ) );
			foreach( string attribute in new string[] { "Name", "Family", "Description", "Manufacture", "Resolution", "SerialNumber", "UnitAddress", "UnitPort", "SubnetMask", "Gateway" } )
			{
				node.AppendChild( doc.CreateElement( "Attribute" ) ).Attributes.Append( doc.CreateAttribute( attribute ) );
			}
			doc.Save( filePath );
		}
	}//MPSeAddNew_Step7_3(class)
}//SolriDor.Wizard(namespace)
