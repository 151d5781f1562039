namespace SolriDor.Wizard
{
    public class AddNew_Device : WizardForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNew_Device));
            this.SuspendLayout();
            // 
            // backButton
            // 
            resources.ApplyResources(this.backButton, "backButton");
            // 
            // nextButton
            // 
            resources.ApplyResources(this.nextButton, "nextButton");
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            // 
            // finishButton
            // 
            resources.ApplyResources(this.finishButton, "finishButton");
            // 
            // AddNew_Device
            // 
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
            this.Name = "AddNew_Device";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.ResumeLayout(false);

        }

        #endregion

        #region AddNew Fields
        private SolriDor.Product500.Product500Device mpse = null;
        private SolriDor.Product600.Product600Device pr600 = null;
        private SolriDor.ProductPAN.ProductPANDevice prPAN = null;
        #endregion

        #region AddNew Properties

        /// <summary>
        /// Gets and Sets the Device instance
        /// </summary>
        public SolriDor.Product500.Product500Device Mpse
        {
            get { return mpse; }
            set { mpse = value; }
        }

        /// <summary>
        /// Gets and Sets the MPSe configuration File
        /// </summary>
        public System.String ConfigFilePath
        {
            get { return configFilePath; }
            set { configFilePath = value; }
        }
        private System.String configFilePath = "";

        /// <summary>
        /// Gets and Sets the MPSe configuration Name
        /// </summary>
        public System.String NewconfigName
        {
            get { return newconfigName; }
            set { newconfigName = value; }
        }
        private System.String newconfigName = "";

        /// <summary>
        /// Gets and Sets the MPSe serial number
        /// </summary>
        public System.String NewserialNum
        {
            get { return newserialNum; }
            set { newserialNum = value; }
        }
        private System.String newserialNum = "";

        /// <summary>
        /// Gets and Sets the MPSe description name
        /// </summary>
        public System.String NewdescriptionName
        {
            get { return newdescriptionName; }
            set { newdescriptionName = value; }
        }
        private System.String newdescriptionName = "";
                
        /// <summary>
        /// Gets and Sets the Product 600 device instance
        /// </summary>
        public SolriDor.Product600.Product600Device Pr600
        {
            get { return pr600; }
            set { pr600 = value; }
        }

        /// <summary>
        /// Gets and Sets the Product PAN instance
        /// </summary>
        public SolriDor.ProductPAN.ProductPANDevice PrPAN
        {
            get { return prPAN; }
            set { prPAN = value; }
        }        
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public AddNew_Device()
        {
            InitializeComponent();

            // Add all the pages
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                new AddNew_Step1(),
                new AddNew_Step2(),
                new AddNew_Step3(),
                new AddNew_Step4(),
                new AddNew_Step5(),
                new MPSeAddNew_Step7_2(),
                new PageNetworkProperties_1(),
                new MPSeAddNew_Step7_3(),
				new MPSeAddNew_Step7_4(),
				new AddNew_StepFinal(),
				new AddNewUSB_Step2(),
				new AddNew_StepSave()
            });
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Catches the FormClosing event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Dispose of the device and remove all wizard pages
            if (e.Cancel == false)
            {
                if (mpse != null)
                    mpse.Dispose();

                this.Controls.Clear();
            }
        }
        
        #endregion
    }
}
