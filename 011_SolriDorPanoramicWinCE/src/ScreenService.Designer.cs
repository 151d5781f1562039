namespace SolriDor.Panoramic.WinCE
{
    partial class ScreenService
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
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScreenService));
            this.pnlSensor = new System.Windows.Forms.Panel();
            this.panbuttonAlignSensor = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonCalibrateSensor = new SolriDor.Panoramic.WinCE.PanButton();
            this.pbSensor = new System.Windows.Forms.PictureBox();
            this.pnlOverheadArm = new System.Windows.Forms.Panel();
            this.panbuttonOverheadArm = new SolriDor.Panoramic.WinCE.PanButton();
            this.pbOverheadArm2 = new System.Windows.Forms.PictureBox();
            this.pbOverheadArm = new System.Windows.Forms.PictureBox();
            this.pnlTouchPanel = new System.Windows.Forms.Panel();
            this.btnTouchTest = new SolriDor.Panoramic.WinCE.PanButton();
            this.lblComponentTitle = new System.Windows.Forms.Label();
            this.pbTouchPanel = new System.Windows.Forms.PictureBox();
            this.pnlPatientTable = new System.Windows.Forms.Panel();
            this.panbuttonWandMotorCheck = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonPushButtonPanelTest = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonCuspidLaserAlignment = new SolriDor.Panoramic.WinCE.PanButton();
            this.pbPatientTable = new System.Windows.Forms.PictureBox();
            this.pnlTubeHead = new System.Windows.Forms.Panel();
            this.panbuttonkVAdjustment = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonExposureKey = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonVerifyCalibration = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonCalibrateCollimator = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonCollimator = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonXRayCalibration = new SolriDor.Panoramic.WinCE.PanButton();
            this.pbTubeHead = new System.Windows.Forms.PictureBox();
            this.pnlNetwork = new System.Windows.Forms.Panel();
            this.panbuttonSettings = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonNetworkInformation = new SolriDor.Panoramic.WinCE.PanButton();
            this.chkExternalCM = new System.Windows.Forms.CheckBox();
            this.chkAlternateAddr = new System.Windows.Forms.CheckBox();
            this.pbNetwork = new System.Windows.Forms.PictureBox();
            this.lblTasks = new System.Windows.Forms.Label();
            this.pbTitleBorder = new System.Windows.Forms.PictureBox();
            this.pnlColumn = new System.Windows.Forms.Panel();
            this.panbuttonColumnMotorCheck = new SolriDor.Panoramic.WinCE.PanButton();
            this.pbColumn = new System.Windows.Forms.PictureBox();
            this.pnlLifeTest = new System.Windows.Forms.Panel();
            this.panbuttonEngineeringLifeTest = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonLifeTestAction = new SolriDor.Panoramic.WinCE.PanButton();
            this.pbLifeTest = new System.Windows.Forms.PictureBox();
            this.pnlUpdate = new System.Windows.Forms.Panel();
            this.panbuttonUpdateViaWorkstation = new SolriDor.Panoramic.WinCE.PanButton();
            this.pnlLasersCheck = new System.Windows.Forms.Panel();
            this.chkLaserCheck = new System.Windows.Forms.CheckBox();
            this.pbLasersCheck = new System.Windows.Forms.PictureBox();
            this.pbUpdate = new System.Windows.Forms.PictureBox();
            this.pbReturnToShipping = new System.Windows.Forms.PictureBox();
            this.pnlReturnToShipping = new System.Windows.Forms.Panel();
            this.panbuttonReturnToShipping = new SolriDor.Panoramic.WinCE.PanButton();
            this.pbMessaging = new System.Windows.Forms.PictureBox();
            this.pnlMessaging = new System.Windows.Forms.Panel();
            this.panbuttonMessageCenter = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonSystemCenter = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonLog = new SolriDor.Panoramic.WinCE.PanButton();
            this.pbPatientEntry = new System.Windows.Forms.PictureBox();
            this.pnlPatientEntry = new System.Windows.Forms.Panel();
            this.tskPatientEntry = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonPatientEntry = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbtnComponentTitle = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonExit = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonLifeTest = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonShipping = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonLaserCheck = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonNetwork = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonUpdate = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonMessaging = new SolriDor.Panoramic.WinCE.PanButton();
            this.panSelector1 = new SolriDor.Panoramic.WinCE.PanSelector();
            this.slidingImageSelector1 = new SolriDor.Panoramic.WinCE.SlidingImageSelector();
            this.pnlSensor.SuspendLayout();
            this.pnlOverheadArm.SuspendLayout();
            this.pnlTouchPanel.SuspendLayout();
            this.pnlPatientTable.SuspendLayout();
            this.pnlTubeHead.SuspendLayout();
            this.pnlNetwork.SuspendLayout();
            this.pnlColumn.SuspendLayout();
            this.pnlLifeTest.SuspendLayout();
            this.pnlUpdate.SuspendLayout();
            this.pnlLasersCheck.SuspendLayout();
            this.pnlReturnToShipping.SuspendLayout();
            this.pnlMessaging.SuspendLayout();
            this.pnlPatientEntry.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlSensor
            // 
            this.pnlSensor.BackColor = System.Drawing.Color.Black;
            this.pnlSensor.Controls.Add(this.panbuttonAlignSensor);
            this.pnlSensor.Controls.Add(this.panbuttonCalibrateSensor);
            resources.ApplyResources(this.pnlSensor, "pnlSensor");
            this.pnlSensor.Name = "pnlSensor";
            // 
            // panbuttonAlignSensor
            // 
            this.panbuttonAlignSensor.BackColor = System.Drawing.Color.Black;
            this.panbuttonAlignSensor.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonAlignSensor, "panbuttonAlignSensor");
            this.panbuttonAlignSensor.ForeColor = System.Drawing.Color.White;
            this.panbuttonAlignSensor.Name = "panbuttonAlignSensor";
            this.panbuttonAlignSensor.Selected = true;
            this.panbuttonAlignSensor.ShowKnob = true;
            this.panbuttonAlignSensor.TextShadow = true;
            this.panbuttonAlignSensor.Click += new System.EventHandler(this.panbuttonAlignSensor_Click);
            // 
            // panbuttonCalibrateSensor
            // 
            this.panbuttonCalibrateSensor.BackColor = System.Drawing.Color.Black;
            this.panbuttonCalibrateSensor.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonCalibrateSensor, "panbuttonCalibrateSensor");
            this.panbuttonCalibrateSensor.ForeColor = System.Drawing.Color.White;
            this.panbuttonCalibrateSensor.Name = "panbuttonCalibrateSensor";
            this.panbuttonCalibrateSensor.Selected = true;
            this.panbuttonCalibrateSensor.ShowKnob = true;
            this.panbuttonCalibrateSensor.TextShadow = true;
            this.panbuttonCalibrateSensor.Click += new System.EventHandler(this.panbuttonCalibrateSensor_Click);
            // 
            // pbSensor
            // 
            resources.ApplyResources(this.pbSensor, "pbSensor");
            this.pbSensor.Name = "pbSensor";
            // 
            // pnlOverheadArm
            // 
            this.pnlOverheadArm.BackColor = System.Drawing.Color.Black;
            this.pnlOverheadArm.Controls.Add(this.panbuttonOverheadArm);
            resources.ApplyResources(this.pnlOverheadArm, "pnlOverheadArm");
            this.pnlOverheadArm.Name = "pnlOverheadArm";
            // 
            // panbuttonOverheadArm
            // 
            this.panbuttonOverheadArm.BackColor = System.Drawing.Color.Black;
            this.panbuttonOverheadArm.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonOverheadArm, "panbuttonOverheadArm");
            this.panbuttonOverheadArm.ForeColor = System.Drawing.Color.White;
            this.panbuttonOverheadArm.Name = "panbuttonOverheadArm";
            this.panbuttonOverheadArm.Selected = true;
            this.panbuttonOverheadArm.ShowKnob = true;
            this.panbuttonOverheadArm.Click += new System.EventHandler(this.panbuttonOverheadArm_Click);
            // 
            // pbOverheadArm2
            // 
            resources.ApplyResources(this.pbOverheadArm2, "pbOverheadArm2");
            this.pbOverheadArm2.Name = "pbOverheadArm2";
            // 
            // pbOverheadArm
            // 
            resources.ApplyResources(this.pbOverheadArm, "pbOverheadArm");
            this.pbOverheadArm.Name = "pbOverheadArm";
            // 
            // pnlTouchPanel
            // 
            this.pnlTouchPanel.BackColor = System.Drawing.Color.Black;
            this.pnlTouchPanel.Controls.Add(this.btnTouchTest);
            resources.ApplyResources(this.pnlTouchPanel, "pnlTouchPanel");
            this.pnlTouchPanel.Name = "pnlTouchPanel";
            // 
            // btnTouchTest
            // 
            this.btnTouchTest.BackColor = System.Drawing.Color.Black;
            this.btnTouchTest.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.btnTouchTest, "btnTouchTest");
            this.btnTouchTest.ForeColor = System.Drawing.Color.White;
            this.btnTouchTest.Name = "btnTouchTest";
            this.btnTouchTest.Selected = true;
            this.btnTouchTest.ShowKnob = true;
            this.btnTouchTest.Click += new System.EventHandler(this.btnTouchTest_Click);
            // 
            // lblComponentTitle
            // 
            resources.ApplyResources(this.lblComponentTitle, "lblComponentTitle");
            this.lblComponentTitle.ForeColor = System.Drawing.Color.White;
            this.lblComponentTitle.Name = "lblComponentTitle";
            // 
            // pbTouchPanel
            // 
            resources.ApplyResources(this.pbTouchPanel, "pbTouchPanel");
            this.pbTouchPanel.Name = "pbTouchPanel";
            // 
            // pnlPatientTable
            // 
            this.pnlPatientTable.BackColor = System.Drawing.Color.Black;
            this.pnlPatientTable.Controls.Add(this.panbuttonWandMotorCheck);
            this.pnlPatientTable.Controls.Add(this.panbuttonPushButtonPanelTest);
            this.pnlPatientTable.Controls.Add(this.panbuttonCuspidLaserAlignment);
            resources.ApplyResources(this.pnlPatientTable, "pnlPatientTable");
            this.pnlPatientTable.Name = "pnlPatientTable";
            // 
            // panbuttonWandMotorCheck
            // 
            this.panbuttonWandMotorCheck.BackColor = System.Drawing.Color.Black;
            this.panbuttonWandMotorCheck.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonWandMotorCheck, "panbuttonWandMotorCheck");
            this.panbuttonWandMotorCheck.ForeColor = System.Drawing.Color.White;
            this.panbuttonWandMotorCheck.Name = "panbuttonWandMotorCheck";
            this.panbuttonWandMotorCheck.Selected = true;
            this.panbuttonWandMotorCheck.ShowKnob = true;
            this.panbuttonWandMotorCheck.Click += new System.EventHandler(this.panbuttonWandMotorCheck_Click);
            // 
            // panbuttonPushButtonPanelTest
            // 
            this.panbuttonPushButtonPanelTest.BackColor = System.Drawing.Color.Black;
            this.panbuttonPushButtonPanelTest.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonPushButtonPanelTest, "panbuttonPushButtonPanelTest");
            this.panbuttonPushButtonPanelTest.ForeColor = System.Drawing.Color.White;
            this.panbuttonPushButtonPanelTest.Name = "panbuttonPushButtonPanelTest";
            this.panbuttonPushButtonPanelTest.Selected = true;
            this.panbuttonPushButtonPanelTest.ShowKnob = true;
            this.panbuttonPushButtonPanelTest.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
            this.panbuttonPushButtonPanelTest.Click += new System.EventHandler(this.panbuttonPushButtonPanelTest_Click);
            // 
            // panbuttonCuspidLaserAlignment
            // 
            this.panbuttonCuspidLaserAlignment.BackColor = System.Drawing.Color.Black;
            this.panbuttonCuspidLaserAlignment.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonCuspidLaserAlignment, "panbuttonCuspidLaserAlignment");
            this.panbuttonCuspidLaserAlignment.ForeColor = System.Drawing.Color.White;
            this.panbuttonCuspidLaserAlignment.Name = "panbuttonCuspidLaserAlignment";
            this.panbuttonCuspidLaserAlignment.Selected = true;
            this.panbuttonCuspidLaserAlignment.ShowKnob = true;
            // 
            // pbPatientTable
            // 
            resources.ApplyResources(this.pbPatientTable, "pbPatientTable");
            this.pbPatientTable.Name = "pbPatientTable";
            // 
            // pnlTubeHead
            // 
            this.pnlTubeHead.BackColor = System.Drawing.Color.Black;
            this.pnlTubeHead.Controls.Add(this.panbuttonkVAdjustment);
            this.pnlTubeHead.Controls.Add(this.panbuttonExposureKey);
            this.pnlTubeHead.Controls.Add(this.panbuttonVerifyCalibration);
            this.pnlTubeHead.Controls.Add(this.panbuttonCalibrateCollimator);
            this.pnlTubeHead.Controls.Add(this.panbuttonCollimator);
            this.pnlTubeHead.Controls.Add(this.panbuttonXRayCalibration);
            resources.ApplyResources(this.pnlTubeHead, "pnlTubeHead");
            this.pnlTubeHead.Name = "pnlTubeHead";
            // 
            // panbuttonkVAdjustment
            // 
            this.panbuttonkVAdjustment.BackColor = System.Drawing.Color.Black;
            this.panbuttonkVAdjustment.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonkVAdjustment, "panbuttonkVAdjustment");
            this.panbuttonkVAdjustment.ForeColor = System.Drawing.Color.White;
            this.panbuttonkVAdjustment.Name = "panbuttonkVAdjustment";
            this.panbuttonkVAdjustment.Selected = true;
            this.panbuttonkVAdjustment.ShowKnob = true;
            this.panbuttonkVAdjustment.TextShadow = true;
            this.panbuttonkVAdjustment.Click += new System.EventHandler(this.panbuttonkVAdjustment_Click);
            // 
            // panbuttonExposureKey
            // 
            this.panbuttonExposureKey.BackColor = System.Drawing.Color.Black;
            this.panbuttonExposureKey.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonExposureKey, "panbuttonExposureKey");
            this.panbuttonExposureKey.ForeColor = System.Drawing.Color.White;
            this.panbuttonExposureKey.Name = "panbuttonExposureKey";
            this.panbuttonExposureKey.Selected = true;
            this.panbuttonExposureKey.ShowKnob = true;
            this.panbuttonExposureKey.TextShadow = true;
            this.panbuttonExposureKey.Click += new System.EventHandler(this.panbuttonExposureKey_Click);
            // 
            // panbuttonVerifyCalibration
            // 
            this.panbuttonVerifyCalibration.BackColor = System.Drawing.Color.Black;
            this.panbuttonVerifyCalibration.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonVerifyCalibration, "panbuttonVerifyCalibration");
            this.panbuttonVerifyCalibration.ForeColor = System.Drawing.Color.White;
            this.panbuttonVerifyCalibration.Name = "panbuttonVerifyCalibration";
            this.panbuttonVerifyCalibration.Selected = true;
            this.panbuttonVerifyCalibration.ShowKnob = true;
            this.panbuttonVerifyCalibration.TextShadow = true;
            // 
            // panbuttonCalibrateCollimator
            // 
            this.panbuttonCalibrateCollimator.BackColor = System.Drawing.Color.Black;
            this.panbuttonCalibrateCollimator.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonCalibrateCollimator, "panbuttonCalibrateCollimator");
            this.panbuttonCalibrateCollimator.ForeColor = System.Drawing.Color.White;
            this.panbuttonCalibrateCollimator.Name = "panbuttonCalibrateCollimator";
            this.panbuttonCalibrateCollimator.Selected = true;
            this.panbuttonCalibrateCollimator.ShowKnob = true;
            this.panbuttonCalibrateCollimator.TextShadow = true;
            this.panbuttonCalibrateCollimator.Click += new System.EventHandler(this.panbuttonCalibrateCollimator_Click);
            // 
            // panbuttonCollimator
            // 
            this.panbuttonCollimator.BackColor = System.Drawing.Color.Black;
            this.panbuttonCollimator.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonCollimator, "panbuttonCollimator");
            this.panbuttonCollimator.ForeColor = System.Drawing.Color.White;
            this.panbuttonCollimator.Name = "panbuttonCollimator";
            this.panbuttonCollimator.Selected = true;
            this.panbuttonCollimator.ShowKnob = true;
            this.panbuttonCollimator.TextShadow = true;
            this.panbuttonCollimator.Click += new System.EventHandler(this.panbuttonCollimator_Click);
            // 
            // panbuttonXRayCalibration
            // 
            this.panbuttonXRayCalibration.BackColor = System.Drawing.Color.Black;
            this.panbuttonXRayCalibration.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonXRayCalibration, "panbuttonXRayCalibration");
            this.panbuttonXRayCalibration.ForeColor = System.Drawing.Color.White;
            this.panbuttonXRayCalibration.Name = "panbuttonXRayCalibration";
            this.panbuttonXRayCalibration.Selected = true;
            this.panbuttonXRayCalibration.ShowKnob = true;
            this.panbuttonXRayCalibration.TextShadow = true;
            this.panbuttonXRayCalibration.Click += new System.EventHandler(this.panbuttonXRayCalibration_Click);
            // 
            // pbTubeHead
            // 
            resources.ApplyResources(this.pbTubeHead, "pbTubeHead");
            this.pbTubeHead.Name = "pbTubeHead";
            // 
            // pnlNetwork
            // 
            this.pnlNetwork.BackColor = System.Drawing.Color.Black;
            this.pnlNetwork.Controls.Add(this.panbuttonSettings);
            this.pnlNetwork.Controls.Add(this.panbuttonNetworkInformation);
            this.pnlNetwork.Controls.Add(this.chkExternalCM);
            this.pnlNetwork.Controls.Add(this.chkAlternateAddr);
            resources.ApplyResources(this.pnlNetwork, "pnlNetwork");
            this.pnlNetwork.Name = "pnlNetwork";
            // 
            // panbuttonSettings
            // 
            this.panbuttonSettings.BackColor = System.Drawing.Color.Black;
            this.panbuttonSettings.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonSettings, "panbuttonSettings");
            this.panbuttonSettings.ForeColor = System.Drawing.Color.White;
            this.panbuttonSettings.Name = "panbuttonSettings";
            this.panbuttonSettings.Selected = true;
            this.panbuttonSettings.ShowKnob = true;
            // 
            // panbuttonNetworkInformation
            // 
            this.panbuttonNetworkInformation.BackColor = System.Drawing.Color.Black;
            this.panbuttonNetworkInformation.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonNetworkInformation, "panbuttonNetworkInformation");
            this.panbuttonNetworkInformation.ForeColor = System.Drawing.Color.White;
            this.panbuttonNetworkInformation.Name = "panbuttonNetworkInformation";
            this.panbuttonNetworkInformation.Selected = true;
            this.panbuttonNetworkInformation.ShowKnob = true;
            this.panbuttonNetworkInformation.Click += new System.EventHandler(this.panbuttonNetworkInformation_Click);
            // 
            // chkExternalCM
            // 
            resources.ApplyResources(this.chkExternalCM, "chkExternalCM");
            this.chkExternalCM.ForeColor = System.Drawing.Color.White;
            this.chkExternalCM.Name = "chkExternalCM";
            // 
            // chkAlternateAddr
            // 
            resources.ApplyResources(this.chkAlternateAddr, "chkAlternateAddr");
            this.chkAlternateAddr.ForeColor = System.Drawing.Color.White;
            this.chkAlternateAddr.Name = "chkAlternateAddr";
            // 
            // pbNetwork
            // 
            resources.ApplyResources(this.pbNetwork, "pbNetwork");
            this.pbNetwork.Name = "pbNetwork";
            // 
            // lblTasks
            // 
            resources.ApplyResources(this.lblTasks, "lblTasks");
            this.lblTasks.ForeColor = System.Drawing.Color.White;
            this.lblTasks.Name = "lblTasks";
            // 
            // pbTitleBorder
            // 
            resources.ApplyResources(this.pbTitleBorder, "pbTitleBorder");
            this.pbTitleBorder.Name = "pbTitleBorder";
            // 
            // pnlColumn
            // 
            this.pnlColumn.BackColor = System.Drawing.Color.Black;
            this.pnlColumn.Controls.Add(this.panbuttonColumnMotorCheck);
            resources.ApplyResources(this.pnlColumn, "pnlColumn");
            this.pnlColumn.Name = "pnlColumn";
            // 
            // panbuttonColumnMotorCheck
            // 
            this.panbuttonColumnMotorCheck.BackColor = System.Drawing.Color.Black;
            this.panbuttonColumnMotorCheck.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonColumnMotorCheck, "panbuttonColumnMotorCheck");
            this.panbuttonColumnMotorCheck.ForeColor = System.Drawing.Color.White;
            this.panbuttonColumnMotorCheck.Name = "panbuttonColumnMotorCheck";
            this.panbuttonColumnMotorCheck.Selected = true;
            this.panbuttonColumnMotorCheck.ShowKnob = true;
            this.panbuttonColumnMotorCheck.Click += new System.EventHandler(this.panbuttonColumnMotorCheck_Click);
            // 
            // pbColumn
            // 
            resources.ApplyResources(this.pbColumn, "pbColumn");
            this.pbColumn.Name = "pbColumn";
            // 
            // pnlLifeTest
            // 
            this.pnlLifeTest.BackColor = System.Drawing.Color.Black;
            this.pnlLifeTest.Controls.Add(this.panbuttonEngineeringLifeTest);
            this.pnlLifeTest.Controls.Add(this.panbuttonLifeTestAction);
            resources.ApplyResources(this.pnlLifeTest, "pnlLifeTest");
            this.pnlLifeTest.Name = "pnlLifeTest";
            // 
            // panbuttonEngineeringLifeTest
            // 
            this.panbuttonEngineeringLifeTest.BackColor = System.Drawing.Color.Black;
            this.panbuttonEngineeringLifeTest.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonEngineeringLifeTest, "panbuttonEngineeringLifeTest");
            this.panbuttonEngineeringLifeTest.ForeColor = System.Drawing.Color.White;
            this.panbuttonEngineeringLifeTest.Name = "panbuttonEngineeringLifeTest";
            this.panbuttonEngineeringLifeTest.Selected = true;
            this.panbuttonEngineeringLifeTest.ShowKnob = true;
            this.panbuttonEngineeringLifeTest.Click += new System.EventHandler(this.panbuttonEngineeringLifeTest_Click);
            // 
            // panbuttonLifeTestAction
            // 
            this.panbuttonLifeTestAction.BackColor = System.Drawing.Color.Black;
            this.panbuttonLifeTestAction.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonLifeTestAction, "panbuttonLifeTestAction");
            this.panbuttonLifeTestAction.ForeColor = System.Drawing.Color.White;
            this.panbuttonLifeTestAction.Name = "panbuttonLifeTestAction";
            this.panbuttonLifeTestAction.Selected = true;
            this.panbuttonLifeTestAction.ShowKnob = true;
            this.panbuttonLifeTestAction.Click += new System.EventHandler(this.panbuttonLifeTestAction_Click);
            // 
            // pbLifeTest
            // 
            resources.ApplyResources(this.pbLifeTest, "pbLifeTest");
            this.pbLifeTest.Name = "pbLifeTest";
            // 
            // pnlUpdate
            // 
            this.pnlUpdate.BackColor = System.Drawing.Color.Black;
            this.pnlUpdate.Controls.Add(this.panbuttonUpdateViaWorkstation);
            resources.ApplyResources(this.pnlUpdate, "pnlUpdate");
            this.pnlUpdate.Name = "pnlUpdate";
            // 
            // panbuttonUpdateViaWorkstation
            // 
            this.panbuttonUpdateViaWorkstation.BackColor = System.Drawing.Color.Black;
            this.panbuttonUpdateViaWorkstation.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonUpdateViaWorkstation, "panbuttonUpdateViaWorkstation");
            this.panbuttonUpdateViaWorkstation.ForeColor = System.Drawing.Color.White;
            this.panbuttonUpdateViaWorkstation.Name = "panbuttonUpdateViaWorkstation";
            this.panbuttonUpdateViaWorkstation.Selected = true;
            this.panbuttonUpdateViaWorkstation.ShowKnob = true;
            // 
            // pnlLasersCheck
            // 
            this.pnlLasersCheck.BackColor = System.Drawing.Color.Black;
            this.pnlLasersCheck.Controls.Add(this.chkLaserCheck);
            resources.ApplyResources(this.pnlLasersCheck, "pnlLasersCheck");
            this.pnlLasersCheck.Name = "pnlLasersCheck";
            // 
            // chkLaserCheck
            // 
            resources.ApplyResources(this.chkLaserCheck, "chkLaserCheck");
            this.chkLaserCheck.ForeColor = System.Drawing.Color.White;
            this.chkLaserCheck.Name = "chkLaserCheck";
            // 
            // pbLasersCheck
            // 
            resources.ApplyResources(this.pbLasersCheck, "pbLasersCheck");
            this.pbLasersCheck.Name = "pbLasersCheck";
            // 
            // pbUpdate
            // 
            resources.ApplyResources(this.pbUpdate, "pbUpdate");
            this.pbUpdate.Name = "pbUpdate";
            // 
            // pbReturnToShipping
            // 
            resources.ApplyResources(this.pbReturnToShipping, "pbReturnToShipping");
            this.pbReturnToShipping.Name = "pbReturnToShipping";
            // 
            // pnlReturnToShipping
            // 
            this.pnlReturnToShipping.BackColor = System.Drawing.Color.Black;
            this.pnlReturnToShipping.Controls.Add(this.panbuttonReturnToShipping);
            resources.ApplyResources(this.pnlReturnToShipping, "pnlReturnToShipping");
            this.pnlReturnToShipping.Name = "pnlReturnToShipping";
            // 
            // panbuttonReturnToShipping
            // 
            this.panbuttonReturnToShipping.BackColor = System.Drawing.Color.Black;
            this.panbuttonReturnToShipping.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonReturnToShipping, "panbuttonReturnToShipping");
            this.panbuttonReturnToShipping.ForeColor = System.Drawing.Color.White;
            this.panbuttonReturnToShipping.Name = "panbuttonReturnToShipping";
            this.panbuttonReturnToShipping.Selected = true;
            this.panbuttonReturnToShipping.ShowKnob = true;
            this.panbuttonReturnToShipping.Click += new System.EventHandler(this.panbuttonReturnToShipping_Click);
            // 
            // pbMessaging
            // 
            resources.ApplyResources(this.pbMessaging, "pbMessaging");
            this.pbMessaging.Name = "pbMessaging";
            // 
            // pnlMessaging
            // 
            this.pnlMessaging.BackColor = System.Drawing.Color.Black;
            this.pnlMessaging.Controls.Add(this.panbuttonMessageCenter);
            this.pnlMessaging.Controls.Add(this.panbuttonSystemCenter);
            this.pnlMessaging.Controls.Add(this.panbuttonLog);
            resources.ApplyResources(this.pnlMessaging, "pnlMessaging");
            this.pnlMessaging.Name = "pnlMessaging";
            // 
            // panbuttonMessageCenter
            // 
            this.panbuttonMessageCenter.BackColor = System.Drawing.Color.Black;
            this.panbuttonMessageCenter.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonMessageCenter, "panbuttonMessageCenter");
            this.panbuttonMessageCenter.ForeColor = System.Drawing.Color.White;
            this.panbuttonMessageCenter.Name = "panbuttonMessageCenter";
            this.panbuttonMessageCenter.Selected = true;
            this.panbuttonMessageCenter.ShowKnob = true;
            this.panbuttonMessageCenter.Click += new System.EventHandler(this.panbuttonMessageCenter_Click);
            // 
            // panbuttonSystemCenter
            // 
            this.panbuttonSystemCenter.BackColor = System.Drawing.Color.Black;
            this.panbuttonSystemCenter.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonSystemCenter, "panbuttonSystemCenter");
            this.panbuttonSystemCenter.ForeColor = System.Drawing.Color.White;
            this.panbuttonSystemCenter.Name = "panbuttonSystemCenter";
            this.panbuttonSystemCenter.Selected = true;
            this.panbuttonSystemCenter.ShowKnob = true;
            this.panbuttonSystemCenter.Click += new System.EventHandler(this.panbuttonSystemCenter_Click);
            // 
            // panbuttonLog
            // 
            this.panbuttonLog.BackColor = System.Drawing.Color.Black;
            this.panbuttonLog.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonLog, "panbuttonLog");
            this.panbuttonLog.ForeColor = System.Drawing.Color.White;
            this.panbuttonLog.Name = "panbuttonLog";
            this.panbuttonLog.Selected = true;
            this.panbuttonLog.ShowKnob = true;
            this.panbuttonLog.Click += new System.EventHandler(this.panbuttonLog_Click);
            // 
            // pbPatientEntry
            // 
            resources.ApplyResources(this.pbPatientEntry, "pbPatientEntry");
            this.pbPatientEntry.Name = "pbPatientEntry";
            // 
            // pnlPatientEntry
            // 
            this.pnlPatientEntry.BackColor = System.Drawing.Color.Black;
            this.pnlPatientEntry.Controls.Add(this.tskPatientEntry);
            resources.ApplyResources(this.pnlPatientEntry, "pnlPatientEntry");
            this.pnlPatientEntry.Name = "pnlPatientEntry";
            // 
            // tskPatientEntry
            // 
            this.tskPatientEntry.BackColor = System.Drawing.Color.Black;
            this.tskPatientEntry.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.tskPatientEntry, "tskPatientEntry");
            this.tskPatientEntry.ForeColor = System.Drawing.Color.White;
            this.tskPatientEntry.Name = "tskPatientEntry";
            this.tskPatientEntry.Selected = true;
            this.tskPatientEntry.ShowKnob = true;
            this.tskPatientEntry.Click += new System.EventHandler(this.tskPatientEntry_Click);
            // 
            // panbuttonPatientEntry
            // 
            this.panbuttonPatientEntry.BackColor = System.Drawing.Color.Black;
            this.panbuttonPatientEntry.BorderColor = System.Drawing.Color.Red;
            this.panbuttonPatientEntry.BorderWidth = 1;
            this.panbuttonPatientEntry.ColorEnd = System.Drawing.Color.Blue;
            this.panbuttonPatientEntry.ColorStart = System.Drawing.Color.Red;
            this.panbuttonPatientEntry.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonPatientEntry, "panbuttonPatientEntry");
            this.panbuttonPatientEntry.ForeColor = System.Drawing.Color.White;
            this.panbuttonPatientEntry.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonPatientEntry.Image")));
            this.panbuttonPatientEntry.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonPatientEntry.ImagePressed")));
            this.panbuttonPatientEntry.Name = "panbuttonPatientEntry";
            this.panbuttonPatientEntry.OffsetEnd = 0;
            this.panbuttonPatientEntry.OffsetStart = 0;
            this.panbuttonPatientEntry.Selected = true;
            this.panbuttonPatientEntry.ShowKnob = false;
            this.panbuttonPatientEntry.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.panbuttonPatientEntry.TextSecondary = "";
            this.panbuttonPatientEntry.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.panbuttonPatientEntry.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.panbuttonPatientEntry.ToggleButton = false;
            this.panbuttonPatientEntry.Click += new System.EventHandler(this.panbuttonPatientEntry_Click);
            // 
            // panbtnComponentTitle
            // 
            this.panbtnComponentTitle.BackColor = System.Drawing.Color.Black;
            this.panbtnComponentTitle.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbtnComponentTitle, "panbtnComponentTitle");
            this.panbtnComponentTitle.ForeColor = System.Drawing.Color.White;
            this.panbtnComponentTitle.Name = "panbtnComponentTitle";
            this.panbtnComponentTitle.Selected = false;
            this.panbtnComponentTitle.ShowKnob = true;
            this.panbtnComponentTitle.TextAlign = System.Drawing.StringAlignment.Far;
            this.panbtnComponentTitle.TextShadow = true;
            // 
            // panbuttonExit
            // 
            this.panbuttonExit.BackColor = System.Drawing.Color.Black;
            this.panbuttonExit.EnableSound = true;
            resources.ApplyResources(this.panbuttonExit, "panbuttonExit");
            this.panbuttonExit.ForeColor = System.Drawing.Color.White;
            this.panbuttonExit.Name = "panbuttonExit";
            this.panbuttonExit.Selected = true;
            this.panbuttonExit.TextShadow = true;
            this.panbuttonExit.Click += new System.EventHandler(this.panbuttonExit_Click);
            // 
            // panbuttonLifeTest
            // 
            this.panbuttonLifeTest.BackColor = System.Drawing.Color.Black;
            this.panbuttonLifeTest.BorderColor = System.Drawing.Color.Red;
            this.panbuttonLifeTest.BorderWidth = 1;
            this.panbuttonLifeTest.ColorEnd = System.Drawing.Color.Blue;
            this.panbuttonLifeTest.ColorStart = System.Drawing.Color.Red;
            this.panbuttonLifeTest.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonLifeTest, "panbuttonLifeTest");
            this.panbuttonLifeTest.ForeColor = System.Drawing.Color.White;
            this.panbuttonLifeTest.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonLifeTest.Image")));
            this.panbuttonLifeTest.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonLifeTest.ImagePressed")));
            this.panbuttonLifeTest.Name = "panbuttonLifeTest";
            this.panbuttonLifeTest.OffsetEnd = 0;
            this.panbuttonLifeTest.OffsetStart = 0;
            this.panbuttonLifeTest.Selected = true;
            this.panbuttonLifeTest.ShowKnob = false;
            this.panbuttonLifeTest.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.panbuttonLifeTest.TextSecondary = "";
            this.panbuttonLifeTest.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.panbuttonLifeTest.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.panbuttonLifeTest.Click += new System.EventHandler(this.panbuttonLifeTest_Click);
            // 
            // panbuttonShipping
            // 
            this.panbuttonShipping.BackColor = System.Drawing.Color.Black;
            this.panbuttonShipping.BorderColor = System.Drawing.Color.Red;
            this.panbuttonShipping.BorderWidth = 1;
            this.panbuttonShipping.ColorEnd = System.Drawing.Color.Blue;
            this.panbuttonShipping.ColorStart = System.Drawing.Color.Red;
            this.panbuttonShipping.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonShipping, "panbuttonShipping");
            this.panbuttonShipping.ForeColor = System.Drawing.Color.White;
            this.panbuttonShipping.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonShipping.Image")));
            this.panbuttonShipping.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonShipping.ImagePressed")));
            this.panbuttonShipping.Name = "panbuttonShipping";
            this.panbuttonShipping.OffsetEnd = 0;
            this.panbuttonShipping.OffsetStart = 0;
            this.panbuttonShipping.Selected = true;
            this.panbuttonShipping.ShowKnob = false;
            this.panbuttonShipping.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.panbuttonShipping.TextSecondary = "";
            this.panbuttonShipping.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.panbuttonShipping.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.panbuttonShipping.Click += new System.EventHandler(this.panbuttonShipping_Click);
            // 
            // panbuttonLaserCheck
            // 
            this.panbuttonLaserCheck.BackColor = System.Drawing.Color.Black;
            this.panbuttonLaserCheck.BorderColor = System.Drawing.Color.Red;
            this.panbuttonLaserCheck.BorderWidth = 1;
            this.panbuttonLaserCheck.ColorEnd = System.Drawing.Color.Blue;
            this.panbuttonLaserCheck.ColorStart = System.Drawing.Color.Red;
            this.panbuttonLaserCheck.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonLaserCheck, "panbuttonLaserCheck");
            this.panbuttonLaserCheck.ForeColor = System.Drawing.Color.White;
            this.panbuttonLaserCheck.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonLaserCheck.Image")));
            this.panbuttonLaserCheck.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonLaserCheck.ImagePressed")));
            this.panbuttonLaserCheck.Name = "panbuttonLaserCheck";
            this.panbuttonLaserCheck.OffsetEnd = 0;
            this.panbuttonLaserCheck.OffsetStart = 0;
            this.panbuttonLaserCheck.Selected = true;
            this.panbuttonLaserCheck.ShowKnob = false;
            this.panbuttonLaserCheck.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.panbuttonLaserCheck.TextSecondary = "";
            this.panbuttonLaserCheck.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.panbuttonLaserCheck.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.panbuttonLaserCheck.ToggleActivated = false;
            this.panbuttonLaserCheck.ToggleButton = false;
            this.panbuttonLaserCheck.Click += new System.EventHandler(this.panbuttonLaserCheck_Click);
            // 
            // panbuttonNetwork
            // 
            this.panbuttonNetwork.BackColor = System.Drawing.Color.Black;
            this.panbuttonNetwork.BorderColor = System.Drawing.Color.Red;
            this.panbuttonNetwork.BorderWidth = 1;
            this.panbuttonNetwork.ColorEnd = System.Drawing.Color.Blue;
            this.panbuttonNetwork.ColorStart = System.Drawing.Color.Red;
            this.panbuttonNetwork.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonNetwork, "panbuttonNetwork");
            this.panbuttonNetwork.ForeColor = System.Drawing.Color.White;
            this.panbuttonNetwork.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonNetwork.Image")));
            this.panbuttonNetwork.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonNetwork.ImagePressed")));
            this.panbuttonNetwork.Name = "panbuttonNetwork";
            this.panbuttonNetwork.OffsetEnd = 0;
            this.panbuttonNetwork.OffsetStart = 0;
            this.panbuttonNetwork.Selected = true;
            this.panbuttonNetwork.ShowKnob = false;
            this.panbuttonNetwork.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.panbuttonNetwork.TextSecondary = "";
            this.panbuttonNetwork.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.panbuttonNetwork.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.panbuttonNetwork.Click += new System.EventHandler(this.panbuttonNetwork_Click);
            // 
            // panbuttonUpdate
            // 
            this.panbuttonUpdate.BackColor = System.Drawing.Color.Black;
            this.panbuttonUpdate.BorderColor = System.Drawing.Color.Red;
            this.panbuttonUpdate.BorderWidth = 1;
            this.panbuttonUpdate.ColorEnd = System.Drawing.Color.Blue;
            this.panbuttonUpdate.ColorStart = System.Drawing.Color.Red;
            this.panbuttonUpdate.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonUpdate, "panbuttonUpdate");
            this.panbuttonUpdate.ForeColor = System.Drawing.Color.White;
            this.panbuttonUpdate.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonUpdate.Image")));
            this.panbuttonUpdate.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonUpdate.ImagePressed")));
            this.panbuttonUpdate.Name = "panbuttonUpdate";
            this.panbuttonUpdate.OffsetEnd = 0;
            this.panbuttonUpdate.OffsetStart = 0;
            this.panbuttonUpdate.Selected = true;
            this.panbuttonUpdate.ShowKnob = false;
            this.panbuttonUpdate.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.panbuttonUpdate.TextSecondary = "";
            this.panbuttonUpdate.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.panbuttonUpdate.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.panbuttonUpdate.Click += new System.EventHandler(this.panbuttonUpdate_Click);
            // 
            // panbuttonMessaging
            // 
            this.panbuttonMessaging.BackColor = System.Drawing.Color.Black;
            this.panbuttonMessaging.BorderColor = System.Drawing.Color.Red;
            this.panbuttonMessaging.BorderWidth = 1;
            this.panbuttonMessaging.ColorEnd = System.Drawing.Color.Blue;
            this.panbuttonMessaging.ColorStart = System.Drawing.Color.Red;
            this.panbuttonMessaging.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonMessaging, "panbuttonMessaging");
            this.panbuttonMessaging.ForeColor = System.Drawing.Color.White;
            this.panbuttonMessaging.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonMessaging.Image")));
            this.panbuttonMessaging.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonMessaging.ImagePressed")));
            this.panbuttonMessaging.Name = "panbuttonMessaging";
            this.panbuttonMessaging.OffsetEnd = 0;
            this.panbuttonMessaging.OffsetStart = 0;
            this.panbuttonMessaging.Selected = true;
            this.panbuttonMessaging.ShowKnob = false;
            this.panbuttonMessaging.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.panbuttonMessaging.TextSecondary = "";
            this.panbuttonMessaging.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.panbuttonMessaging.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.panbuttonMessaging.Click += new System.EventHandler(this.panbuttonMessaging_Click);
            // 
            // panSelector1
            // 
            resources.ApplyResources(this.panSelector1, "panSelector1");
            this.panSelector1.Name = "panSelector1";
            this.panSelector1.SelectionChanged += new System.EventHandler(this.panSelector1_SelectionChanged);
            // 
            // slidingImageSelector1
            // 
            this.slidingImageSelector1.Image_NoSelection = ((System.Drawing.Image)(resources.GetObject("slidingImageSelector1.Image_NoSelection")));
            this.slidingImageSelector1.Image_Selected = ((System.Drawing.Image)(resources.GetObject("slidingImageSelector1.Image_Selected")));
            resources.ApplyResources(this.slidingImageSelector1, "slidingImageSelector1");
            this.slidingImageSelector1.Name = "slidingImageSelector1";
            this.slidingImageSelector1.SlideEnabled = false;
            // 
            // ScreenService
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.pbPatientEntry);
            this.Controls.Add(this.pbTitleBorder);
            this.Controls.Add(this.pbMessaging);
            this.Controls.Add(this.panbuttonPatientEntry);
            this.Controls.Add(this.panbtnComponentTitle);
            this.Controls.Add(this.panbuttonExit);
            this.Controls.Add(this.panbuttonLifeTest);
            this.Controls.Add(this.lblComponentTitle);
            this.Controls.Add(this.panbuttonShipping);
            this.Controls.Add(this.panbuttonLaserCheck);
            this.Controls.Add(this.panbuttonNetwork);
            this.Controls.Add(this.panbuttonUpdate);
            this.Controls.Add(this.panbuttonMessaging);
            this.Controls.Add(this.panSelector1);
            this.Controls.Add(this.lblTasks);
            this.Controls.Add(this.pbSensor);
            this.Controls.Add(this.pbTouchPanel);
            this.Controls.Add(this.pbTubeHead);
            this.Controls.Add(this.pbOverheadArm2);
            this.Controls.Add(this.pbOverheadArm);
            this.Controls.Add(this.pbNetwork);
            this.Controls.Add(this.pbPatientTable);
            this.Controls.Add(this.pbLasersCheck);
            this.Controls.Add(this.pbReturnToShipping);
            this.Controls.Add(this.pbUpdate);
            this.Controls.Add(this.pbColumn);
            this.Controls.Add(this.pbLifeTest);
            this.Controls.Add(this.pnlTubeHead);
            this.Controls.Add(this.pnlNetwork);
            this.Controls.Add(this.pnlMessaging);
            this.Controls.Add(this.pnlOverheadArm);
            this.Controls.Add(this.pnlSensor);
            this.Controls.Add(this.pnlPatientTable);
            this.Controls.Add(this.pnlLasersCheck);
            this.Controls.Add(this.pnlReturnToShipping);
            this.Controls.Add(this.pnlUpdate);
            this.Controls.Add(this.pnlTouchPanel);
            this.Controls.Add(this.pnlPatientEntry);
            this.Controls.Add(this.pnlLifeTest);
            this.Controls.Add(this.pnlColumn);
            this.Name = "ScreenService";
            resources.ApplyResources(this, "$this");
            this.pnlSensor.ResumeLayout(false);
            this.pnlOverheadArm.ResumeLayout(false);
            this.pnlTouchPanel.ResumeLayout(false);
            this.pnlPatientTable.ResumeLayout(false);
            this.pnlTubeHead.ResumeLayout(false);
            this.pnlNetwork.ResumeLayout(false);
            this.pnlColumn.ResumeLayout(false);
            this.pnlLifeTest.ResumeLayout(false);
            this.pnlUpdate.ResumeLayout(false);
            this.pnlLasersCheck.ResumeLayout(false);
            this.pnlReturnToShipping.ResumeLayout(false);
            this.pnlMessaging.ResumeLayout(false);
            this.pnlPatientEntry.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        public SlidingImageSelector slidingImageSelector1;
        private System.Windows.Forms.PictureBox pbSensor;
        private System.Windows.Forms.PictureBox pbOverheadArm;
        public PanSelector panSelector1;
        public System.Windows.Forms.Panel pnlSensor;
        public System.Windows.Forms.Panel pnlOverheadArm;
        private System.Windows.Forms.PictureBox pbOverheadArm2;
        public System.Windows.Forms.Panel pnlTouchPanel;
        
        private System.Windows.Forms.Label lblComponentTitle;
        private System.Windows.Forms.PictureBox pbTouchPanel;
        public System.Windows.Forms.Panel pnlPatientTable;
        private System.Windows.Forms.PictureBox pbPatientTable;
        public System.Windows.Forms.Panel pnlTubeHead;
        private System.Windows.Forms.PictureBox pbTubeHead;
        public PanButton panbuttonMessaging;
        public PanButton panbuttonUpdate;
        public PanButton panbuttonNetwork;
        public PanButton panbuttonLaserCheck;
        public PanButton panbuttonShipping;
        public System.Windows.Forms.Panel pnlNetwork;
        private System.Windows.Forms.PictureBox pbNetwork;
        public System.Windows.Forms.CheckBox chkExternalCM;
        public System.Windows.Forms.CheckBox chkAlternateAddr;
        private System.Windows.Forms.Label lblTasks;
        private PanButton panbuttonCalibrateSensor;
        private PanButton panbuttonOverheadArm;
        private PanButton panbuttonPushButtonPanelTest;
        private PanButton panbuttonCuspidLaserAlignment;
        private PanButton panbuttonWandMotorCheck;
        private PanButton panbuttonCollimator;
        private PanButton panbuttonXRayCalibration;
        private System.Windows.Forms.PictureBox pbTitleBorder;
        public PanButton panbuttonLifeTest;
        private PanButton panbuttonExit;
        private PanButton panbuttonCalibrateCollimator;
        public System.Windows.Forms.Panel pnlColumn;
        private PanButton panbuttonColumnMotorCheck;
        private System.Windows.Forms.PictureBox pbColumn;
        public System.Windows.Forms.Panel pnlLifeTest;
        private System.Windows.Forms.PictureBox pbLifeTest;
        public PanButton panbuttonLifeTestAction;
        public PanButton btnTouchTest;
        public System.Windows.Forms.Panel pnlUpdate;
        public PanButton panbuttonUpdateViaWorkstation;
        public System.Windows.Forms.Panel pnlLasersCheck;
        private System.Windows.Forms.CheckBox chkLaserCheck;
        private System.Windows.Forms.PictureBox pbLasersCheck;
        private System.Windows.Forms.PictureBox pbUpdate;
        private System.Windows.Forms.PictureBox pbReturnToShipping;
        public System.Windows.Forms.Panel pnlReturnToShipping;
        public PanButton panbuttonReturnToShipping;
        private PanButton panbuttonNetworkInformation;
        private PanButton panbuttonSettings;
        private PanButton panbuttonVerifyCalibration;
        private PanButton panbuttonAlignSensor;
        private PanButton panbtnComponentTitle;
        public PanButton panbuttonPatientEntry;
        private PanButton panbuttonExposureKey;
        private System.Windows.Forms.PictureBox pbMessaging;
        public System.Windows.Forms.Panel pnlMessaging;
        private PanButton panbuttonLog;
        private PanButton panbuttonSystemCenter;
        private PanButton panbuttonMessageCenter;
        public PanButton panbuttonEngineeringLifeTest;
        private System.Windows.Forms.PictureBox pbPatientEntry;
        public System.Windows.Forms.Panel pnlPatientEntry;
        public PanButton tskPatientEntry;
        private PanButton panbuttonkVAdjustment;          
    }
}
