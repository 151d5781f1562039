// Missing form of the device wizard (021), written from its pages (AddExisting_Step3, _Step4,
// _StepFinal) and from AddNew_Device: the wizard that adds a 500 unit already on the network.
namespace SolriDor.Wizard
{
    public class AddExisting_Device : WizardForm
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Gets and Sets the Device instance; AddExisting_Step3 makes it on Connect.
        /// </summary>
        public SolriDor.Product500.Product500Device Mpse { get; set; }

        public AddExisting_Device()
        {
            InitializeComponent();

            // Add all the pages
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                new AddExisting_Step3(),
                new AddExisting_Step4(),
                new AddExisting_StepFinal()
            });
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (null != Mpse)
            {
                Mpse.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddExisting_Device));
            this.SuspendLayout();
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
            this.Name = "AddExisting_Device";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Dispose of the device and remove all wizard pages, as AddNew_Device does.
        /// </summary>
        private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (e.Cancel == false)
            {
                if (Mpse != null)
                    Mpse.Dispose();

                this.Controls.Clear();
            }
        }
    }
}
