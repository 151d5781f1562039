// Missing form of the device wizard (021), written from its page AddDevice_Step1 and in the style
// of AddNew_Device and AddExisting_Device: the wizard that starts, where the user picks a new or an
// existing device.
namespace SolriDor.Wizard
{
    public class Add_Device : WizardForm
    {
        public Add_Device()
        {
            InitializeComponent();

            // Add all the pages
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                new AddDevice_Step1(this)
            });
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Add_Device));
            this.SuspendLayout();
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
            this.Name = "Add_Device";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// AddDevice_Step1 hands on "YES" for a new device and "NO" for an existing one: that
        /// wizard takes this one's place, and this one closes when it closes.
        /// </summary>
        protected override void GoNext(string choice)
        {
            WizardForm wizard;
            if (choice == "YES")
                wizard = new AddNew_Device();
            else if (choice == "NO")
                wizard = new AddExisting_Device();
            else
            {
                base.GoNext(choice);
                return;
            }
            Hide();
            wizard.FormClosed += delegate { Close(); };
            wizard.Show();
        }
    }
}
