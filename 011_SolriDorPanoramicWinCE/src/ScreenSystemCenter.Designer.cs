namespace SolriDor.Panoramic.WinCE
{
    partial class ScreenSystemCenter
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScreenSystemCenter));
            this.lblVantageTouchVersion = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblVantageTouchBootLoader = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lblVantageTouchOS = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.pnlVantageTouch = new System.Windows.Forms.Panel();
            this.lblComponentTitle = new System.Windows.Forms.Label();
            this.pnlWorkstation = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.lblWorkstationVersion = new System.Windows.Forms.Label();
            this.lblWorkstationProtocolVersion = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.pnlSensor = new System.Windows.Forms.Panel();
            this.lblSensorVersionValue = new System.Windows.Forms.Label();
            this.lblSensorVersionTitle = new System.Windows.Forms.Label();
            this.lblSensorCalibrationTimestamp = new System.Windows.Forms.Label();
            this.lblSensorCommStatusTitle = new System.Windows.Forms.Label();
            this.lblSensorCalibrationStatusValue = new System.Windows.Forms.Label();
            this.lblSensorSerialValue = new System.Windows.Forms.Label();
            this.lblSensorTypeValue = new System.Windows.Forms.Label();
            this.lblSensorStatusTitle = new System.Windows.Forms.Label();
            this.lblSensorSerialTitle = new System.Windows.Forms.Label();
            this.lblSensorTypeTitle = new System.Windows.Forms.Label();
            this.pnlRTC = new System.Windows.Forms.Panel();
            this.lblProtocolVersion = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.lblRealTimeVersion = new System.Windows.Forms.Label();
            this.pnlRTCServiceOnly = new System.Windows.Forms.Panel();
            this.label63 = new System.Windows.Forms.Label();
            this.label26 = new System.Windows.Forms.Label();
            this.lblCollimatorCalibration3 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.lblRealTimeBootupsCount = new System.Windows.Forms.Label();
            this.label28 = new System.Windows.Forms.Label();
            this.label35 = new System.Windows.Forms.Label();
            this.label47 = new System.Windows.Forms.Label();
            this.lblCalibrationPosition0 = new System.Windows.Forms.Label();
            this.lblNode0Version = new System.Windows.Forms.Label();
            this.label39 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.lblPotentiometerCalibrationPosition3 = new System.Windows.Forms.Label();
            this.lblNode1Version = new System.Windows.Forms.Label();
            this.lblCollimatorCalibration2 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.lblCalibrationPosition1 = new System.Windows.Forms.Label();
            this.lblNode2Version = new System.Windows.Forms.Label();
            this.label49 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label58 = new System.Windows.Forms.Label();
            this.lblNode3Version = new System.Windows.Forms.Label();
            this.label41 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.lblPotentiometerCalibrationPosition2 = new System.Windows.Forms.Label();
            this.lblNode4Version = new System.Windows.Forms.Label();
            this.lblCollimatorCalibration1 = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.lblCalibrationPosition2 = new System.Windows.Forms.Label();
            this.label70 = new System.Windows.Forms.Label();
            this.label51 = new System.Windows.Forms.Label();
            this.lblNode6Version = new System.Windows.Forms.Label();
            this.label60 = new System.Windows.Forms.Label();
            this.lblNode5Version = new System.Windows.Forms.Label();
            this.label43 = new System.Windows.Forms.Label();
            this.lblPotentiometerCalibrationPosition1 = new System.Windows.Forms.Label();
            this.lblCollimatorCalibration0 = new System.Windows.Forms.Label();
            this.lblCalibrationPosition3 = new System.Windows.Forms.Label();
            this.label53 = new System.Windows.Forms.Label();
            this.label62 = new System.Windows.Forms.Label();
            this.label45 = new System.Windows.Forms.Label();
            this.lblPotentiometerCalibrationPosition0 = new System.Windows.Forms.Label();
            this.lblCalibrationPosition4 = new System.Windows.Forms.Label();
            this.lblClockCalibration = new System.Windows.Forms.Label();
            this.label55 = new System.Windows.Forms.Label();
            this.lblRealTimeClockCalibration = new System.Windows.Forms.Label();
            this.label38 = new System.Windows.Forms.Label();
            this.label56 = new System.Windows.Forms.Label();
            this.label37 = new System.Windows.Forms.Label();
            this.lblXRayVersion = new System.Windows.Forms.Label();
            this.label33 = new System.Windows.Forms.Label();
            this.lblTotalExposuresCount = new System.Windows.Forms.Label();
            this.label31 = new System.Windows.Forms.Label();
            this.lblTotalExposuresEnergy = new System.Windows.Forms.Label();
            this.panbuttonCenterSwitcher = new PanButton();
            this.systemCenterSelectionIndicator1 = new SystemCenterSelectionIndicator();
            this.systemCenterSelection1 = new SystemCenterSelection();
            this.CloseButton = new PanButton();
            this.btnClose = new PanButton();
            this.pnlVantageTouch.SuspendLayout();
            this.pnlWorkstation.SuspendLayout();
            this.pnlSensor.SuspendLayout();
            this.pnlRTC.SuspendLayout();
            this.pnlRTCServiceOnly.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblVantageTouchVersion
            // 
            resources.ApplyResources(this.lblVantageTouchVersion, "lblVantageTouchVersion");
            this.lblVantageTouchVersion.ForeColor = System.Drawing.Color.White;
            this.lblVantageTouchVersion.Name = "lblVantageTouchVersion";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Name = "label2";
            // 
            // lblVantageTouchBootLoader
            // 
            resources.ApplyResources(this.lblVantageTouchBootLoader, "lblVantageTouchBootLoader");
            this.lblVantageTouchBootLoader.ForeColor = System.Drawing.Color.White;
            this.lblVantageTouchBootLoader.Name = "lblVantageTouchBootLoader";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.ForeColor = System.Drawing.Color.White;
            this.label4.Name = "label4";
            // 
            // lblVantageTouchOS
            // 
            resources.ApplyResources(this.lblVantageTouchOS, "lblVantageTouchOS");
            this.lblVantageTouchOS.ForeColor = System.Drawing.Color.White;
            this.lblVantageTouchOS.Name = "lblVantageTouchOS";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.ForeColor = System.Drawing.Color.White;
            this.label6.Name = "label6";
            // 
            // pnlVantageTouch
            // 
            this.pnlVantageTouch.BackColor = System.Drawing.Color.Black;
            this.pnlVantageTouch.Controls.Add(this.lblVantageTouchOS);
            this.pnlVantageTouch.Controls.Add(this.lblVantageTouchVersion);
            this.pnlVantageTouch.Controls.Add(this.label6);
            this.pnlVantageTouch.Controls.Add(this.label2);
            this.pnlVantageTouch.Controls.Add(this.label4);
            this.pnlVantageTouch.Controls.Add(this.lblVantageTouchBootLoader);
            resources.ApplyResources(this.pnlVantageTouch, "pnlVantageTouch");
            this.pnlVantageTouch.Name = "pnlVantageTouch";
            // 
            // lblComponentTitle
            // 
            resources.ApplyResources(this.lblComponentTitle, "lblComponentTitle");
            this.lblComponentTitle.ForeColor = System.Drawing.Color.White;
            this.lblComponentTitle.Name = "lblComponentTitle";
            // 
            // pnlWorkstation
            // 
            this.pnlWorkstation.BackColor = System.Drawing.Color.Black;
            this.pnlWorkstation.Controls.Add(this.label1);
            this.pnlWorkstation.Controls.Add(this.lblWorkstationVersion);
            this.pnlWorkstation.Controls.Add(this.lblWorkstationProtocolVersion);
            this.pnlWorkstation.Controls.Add(this.label11);
            resources.ApplyResources(this.pnlWorkstation, "pnlWorkstation");
            this.pnlWorkstation.Name = "pnlWorkstation";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Name = "label1";
            // 
            // lblWorkstationVersion
            // 
            resources.ApplyResources(this.lblWorkstationVersion, "lblWorkstationVersion");
            this.lblWorkstationVersion.ForeColor = System.Drawing.Color.White;
            this.lblWorkstationVersion.Name = "lblWorkstationVersion";
            // 
            // lblWorkstationProtocolVersion
            // 
            resources.ApplyResources(this.lblWorkstationProtocolVersion, "lblWorkstationProtocolVersion");
            this.lblWorkstationProtocolVersion.ForeColor = System.Drawing.Color.White;
            this.lblWorkstationProtocolVersion.Name = "lblWorkstationProtocolVersion";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.ForeColor = System.Drawing.Color.White;
            this.label11.Name = "label11";
            // 
            // pnlSensor
            // 
            this.pnlSensor.BackColor = System.Drawing.Color.Black;
            this.pnlSensor.Controls.Add(this.lblSensorVersionValue);
            this.pnlSensor.Controls.Add(this.lblSensorVersionTitle);
            this.pnlSensor.Controls.Add(this.lblSensorCalibrationTimestamp);
            this.pnlSensor.Controls.Add(this.lblSensorCommStatusTitle);
            this.pnlSensor.Controls.Add(this.lblSensorCalibrationStatusValue);
            this.pnlSensor.Controls.Add(this.lblSensorSerialValue);
            this.pnlSensor.Controls.Add(this.lblSensorTypeValue);
            this.pnlSensor.Controls.Add(this.lblSensorStatusTitle);
            this.pnlSensor.Controls.Add(this.lblSensorSerialTitle);
            this.pnlSensor.Controls.Add(this.lblSensorTypeTitle);
            resources.ApplyResources(this.pnlSensor, "pnlSensor");
            this.pnlSensor.Name = "pnlSensor";
            // 
            // lblSensorVersionValue
            // 
            this.lblSensorVersionValue.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblSensorVersionValue, "lblSensorVersionValue");
            this.lblSensorVersionValue.ForeColor = System.Drawing.Color.White;
            this.lblSensorVersionValue.Name = "lblSensorVersionValue";
            // 
            // lblSensorVersionTitle
            // 
            this.lblSensorVersionTitle.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblSensorVersionTitle, "lblSensorVersionTitle");
            this.lblSensorVersionTitle.ForeColor = System.Drawing.Color.White;
            this.lblSensorVersionTitle.Name = "lblSensorVersionTitle";
            // 
            // lblSensorCalibrationTimestamp
            // 
            this.lblSensorCalibrationTimestamp.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblSensorCalibrationTimestamp, "lblSensorCalibrationTimestamp");
            this.lblSensorCalibrationTimestamp.ForeColor = System.Drawing.Color.White;
            this.lblSensorCalibrationTimestamp.Name = "lblSensorCalibrationTimestamp";
            // 
            // lblSensorCommStatusTitle
            // 
            this.lblSensorCommStatusTitle.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblSensorCommStatusTitle, "lblSensorCommStatusTitle");
            this.lblSensorCommStatusTitle.ForeColor = System.Drawing.Color.White;
            this.lblSensorCommStatusTitle.Name = "lblSensorCommStatusTitle";
            // 
            // lblSensorCalibrationStatusValue
            // 
            this.lblSensorCalibrationStatusValue.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblSensorCalibrationStatusValue, "lblSensorCalibrationStatusValue");
            this.lblSensorCalibrationStatusValue.ForeColor = System.Drawing.Color.White;
            this.lblSensorCalibrationStatusValue.Name = "lblSensorCalibrationStatusValue";
            // 
            // lblSensorSerialValue
            // 
            this.lblSensorSerialValue.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblSensorSerialValue, "lblSensorSerialValue");
            this.lblSensorSerialValue.ForeColor = System.Drawing.Color.White;
            this.lblSensorSerialValue.Name = "lblSensorSerialValue";
            // 
            // lblSensorTypeValue
            // 
            this.lblSensorTypeValue.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblSensorTypeValue, "lblSensorTypeValue");
            this.lblSensorTypeValue.ForeColor = System.Drawing.Color.White;
            this.lblSensorTypeValue.Name = "lblSensorTypeValue";
            // 
            // lblSensorStatusTitle
            // 
            this.lblSensorStatusTitle.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblSensorStatusTitle, "lblSensorStatusTitle");
            this.lblSensorStatusTitle.ForeColor = System.Drawing.Color.White;
            this.lblSensorStatusTitle.Name = "lblSensorStatusTitle";
            // 
            // lblSensorSerialTitle
            // 
            this.lblSensorSerialTitle.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblSensorSerialTitle, "lblSensorSerialTitle");
            this.lblSensorSerialTitle.ForeColor = System.Drawing.Color.White;
            this.lblSensorSerialTitle.Name = "lblSensorSerialTitle";
            // 
            // lblSensorTypeTitle
            // 
            this.lblSensorTypeTitle.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblSensorTypeTitle, "lblSensorTypeTitle");
            this.lblSensorTypeTitle.ForeColor = System.Drawing.Color.White;
            this.lblSensorTypeTitle.Name = "lblSensorTypeTitle";
            // 
            // pnlRTC
            // 
            this.pnlRTC.BackColor = System.Drawing.Color.Black;
            this.pnlRTC.Controls.Add(this.lblProtocolVersion);
            this.pnlRTC.Controls.Add(this.label3);
            this.pnlRTC.Controls.Add(this.label22);
            this.pnlRTC.Controls.Add(this.lblRealTimeVersion);
            this.pnlRTC.Controls.Add(this.pnlRTCServiceOnly);
            resources.ApplyResources(this.pnlRTC, "pnlRTC");
            this.pnlRTC.Name = "pnlRTC";
            // 
            // lblProtocolVersion
            // 
            this.lblProtocolVersion.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblProtocolVersion, "lblProtocolVersion");
            this.lblProtocolVersion.ForeColor = System.Drawing.Color.White;
            this.lblProtocolVersion.Name = "lblProtocolVersion";
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label3, "label3");
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Name = "label3";
            // 
            // label22
            // 
            this.label22.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label22, "label22");
            this.label22.ForeColor = System.Drawing.Color.White;
            this.label22.Name = "label22";
            // 
            // lblRealTimeVersion
            // 
            this.lblRealTimeVersion.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblRealTimeVersion, "lblRealTimeVersion");
            this.lblRealTimeVersion.ForeColor = System.Drawing.Color.White;
            this.lblRealTimeVersion.Name = "lblRealTimeVersion";
            // 
            // pnlRTCServiceOnly
            // 
            this.pnlRTCServiceOnly.BackColor = System.Drawing.Color.Black;
            this.pnlRTCServiceOnly.Controls.Add(this.label63);
            this.pnlRTCServiceOnly.Controls.Add(this.label26);
            this.pnlRTCServiceOnly.Controls.Add(this.lblCollimatorCalibration3);
            this.pnlRTCServiceOnly.Controls.Add(this.label7);
            this.pnlRTCServiceOnly.Controls.Add(this.label10);
            this.pnlRTCServiceOnly.Controls.Add(this.lblRealTimeBootupsCount);
            this.pnlRTCServiceOnly.Controls.Add(this.label28);
            this.pnlRTCServiceOnly.Controls.Add(this.label35);
            this.pnlRTCServiceOnly.Controls.Add(this.label47);
            this.pnlRTCServiceOnly.Controls.Add(this.lblCalibrationPosition0);
            this.pnlRTCServiceOnly.Controls.Add(this.lblNode0Version);
            this.pnlRTCServiceOnly.Controls.Add(this.label39);
            this.pnlRTCServiceOnly.Controls.Add(this.label13);
            this.pnlRTCServiceOnly.Controls.Add(this.lblPotentiometerCalibrationPosition3);
            this.pnlRTCServiceOnly.Controls.Add(this.lblNode1Version);
            this.pnlRTCServiceOnly.Controls.Add(this.lblCollimatorCalibration2);
            this.pnlRTCServiceOnly.Controls.Add(this.label15);
            this.pnlRTCServiceOnly.Controls.Add(this.lblCalibrationPosition1);
            this.pnlRTCServiceOnly.Controls.Add(this.lblNode2Version);
            this.pnlRTCServiceOnly.Controls.Add(this.label49);
            this.pnlRTCServiceOnly.Controls.Add(this.label17);
            this.pnlRTCServiceOnly.Controls.Add(this.label58);
            this.pnlRTCServiceOnly.Controls.Add(this.lblNode3Version);
            this.pnlRTCServiceOnly.Controls.Add(this.label41);
            this.pnlRTCServiceOnly.Controls.Add(this.label20);
            this.pnlRTCServiceOnly.Controls.Add(this.lblPotentiometerCalibrationPosition2);
            this.pnlRTCServiceOnly.Controls.Add(this.lblNode4Version);
            this.pnlRTCServiceOnly.Controls.Add(this.lblCollimatorCalibration1);
            this.pnlRTCServiceOnly.Controls.Add(this.label25);
            this.pnlRTCServiceOnly.Controls.Add(this.lblCalibrationPosition2);
            this.pnlRTCServiceOnly.Controls.Add(this.label70);
            this.pnlRTCServiceOnly.Controls.Add(this.label51);
            this.pnlRTCServiceOnly.Controls.Add(this.lblNode6Version);
            this.pnlRTCServiceOnly.Controls.Add(this.label60);
            this.pnlRTCServiceOnly.Controls.Add(this.lblNode5Version);
            this.pnlRTCServiceOnly.Controls.Add(this.label43);
            this.pnlRTCServiceOnly.Controls.Add(this.lblPotentiometerCalibrationPosition1);
            this.pnlRTCServiceOnly.Controls.Add(this.lblCollimatorCalibration0);
            this.pnlRTCServiceOnly.Controls.Add(this.lblCalibrationPosition3);
            this.pnlRTCServiceOnly.Controls.Add(this.label53);
            this.pnlRTCServiceOnly.Controls.Add(this.label62);
            this.pnlRTCServiceOnly.Controls.Add(this.label45);
            this.pnlRTCServiceOnly.Controls.Add(this.lblPotentiometerCalibrationPosition0);
            this.pnlRTCServiceOnly.Controls.Add(this.lblCalibrationPosition4);
            this.pnlRTCServiceOnly.Controls.Add(this.lblClockCalibration);
            this.pnlRTCServiceOnly.Controls.Add(this.label55);
            this.pnlRTCServiceOnly.Controls.Add(this.lblRealTimeClockCalibration);
            this.pnlRTCServiceOnly.Controls.Add(this.label38);
            this.pnlRTCServiceOnly.Controls.Add(this.label56);
            this.pnlRTCServiceOnly.Controls.Add(this.label37);
            this.pnlRTCServiceOnly.Controls.Add(this.lblXRayVersion);
            this.pnlRTCServiceOnly.Controls.Add(this.label33);
            this.pnlRTCServiceOnly.Controls.Add(this.lblTotalExposuresCount);
            this.pnlRTCServiceOnly.Controls.Add(this.label31);
            this.pnlRTCServiceOnly.Controls.Add(this.lblTotalExposuresEnergy);
            resources.ApplyResources(this.pnlRTCServiceOnly, "pnlRTCServiceOnly");
            this.pnlRTCServiceOnly.Name = "pnlRTCServiceOnly";
            // 
            // label63
            // 
            this.label63.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label63, "label63");
            this.label63.ForeColor = System.Drawing.Color.White;
            this.label63.Name = "label63";
            // 
            // label26
            // 
            this.label26.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label26, "label26");
            this.label26.ForeColor = System.Drawing.Color.White;
            this.label26.Name = "label26";
            // 
            // lblCollimatorCalibration3
            // 
            this.lblCollimatorCalibration3.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblCollimatorCalibration3, "lblCollimatorCalibration3");
            this.lblCollimatorCalibration3.ForeColor = System.Drawing.Color.White;
            this.lblCollimatorCalibration3.Name = "lblCollimatorCalibration3";
            // 
            // label7
            // 
            this.label7.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label7, "label7");
            this.label7.ForeColor = System.Drawing.Color.White;
            this.label7.Name = "label7";
            // 
            // label10
            // 
            this.label10.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label10, "label10");
            this.label10.ForeColor = System.Drawing.Color.White;
            this.label10.Name = "label10";
            // 
            // lblRealTimeBootupsCount
            // 
            this.lblRealTimeBootupsCount.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblRealTimeBootupsCount, "lblRealTimeBootupsCount");
            this.lblRealTimeBootupsCount.ForeColor = System.Drawing.Color.White;
            this.lblRealTimeBootupsCount.Name = "lblRealTimeBootupsCount";
            // 
            // label28
            // 
            this.label28.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label28, "label28");
            this.label28.ForeColor = System.Drawing.Color.White;
            this.label28.Name = "label28";
            // 
            // label35
            // 
            this.label35.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label35, "label35");
            this.label35.ForeColor = System.Drawing.Color.White;
            this.label35.Name = "label35";
            // 
            // label47
            // 
            this.label47.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label47, "label47");
            this.label47.ForeColor = System.Drawing.Color.White;
            this.label47.Name = "label47";
            // 
            // lblCalibrationPosition0
            // 
            this.lblCalibrationPosition0.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblCalibrationPosition0, "lblCalibrationPosition0");
            this.lblCalibrationPosition0.ForeColor = System.Drawing.Color.White;
            this.lblCalibrationPosition0.Name = "lblCalibrationPosition0";
            // 
            // lblNode0Version
            // 
            this.lblNode0Version.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblNode0Version, "lblNode0Version");
            this.lblNode0Version.ForeColor = System.Drawing.Color.White;
            this.lblNode0Version.Name = "lblNode0Version";
            // 
            // label39
            // 
            this.label39.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label39, "label39");
            this.label39.ForeColor = System.Drawing.Color.White;
            this.label39.Name = "label39";
            // 
            // label13
            // 
            this.label13.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label13, "label13");
            this.label13.ForeColor = System.Drawing.Color.White;
            this.label13.Name = "label13";
            // 
            // lblPotentiometerCalibrationPosition3
            // 
            this.lblPotentiometerCalibrationPosition3.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblPotentiometerCalibrationPosition3, "lblPotentiometerCalibrationPosition3");
            this.lblPotentiometerCalibrationPosition3.ForeColor = System.Drawing.Color.White;
            this.lblPotentiometerCalibrationPosition3.Name = "lblPotentiometerCalibrationPosition3";
            // 
            // lblNode1Version
            // 
            this.lblNode1Version.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblNode1Version, "lblNode1Version");
            this.lblNode1Version.ForeColor = System.Drawing.Color.White;
            this.lblNode1Version.Name = "lblNode1Version";
            // 
            // lblCollimatorCalibration2
            // 
            this.lblCollimatorCalibration2.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblCollimatorCalibration2, "lblCollimatorCalibration2");
            this.lblCollimatorCalibration2.ForeColor = System.Drawing.Color.White;
            this.lblCollimatorCalibration2.Name = "lblCollimatorCalibration2";
            // 
            // label15
            // 
            this.label15.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label15, "label15");
            this.label15.ForeColor = System.Drawing.Color.White;
            this.label15.Name = "label15";
            // 
            // lblCalibrationPosition1
            // 
            this.lblCalibrationPosition1.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblCalibrationPosition1, "lblCalibrationPosition1");
            this.lblCalibrationPosition1.ForeColor = System.Drawing.Color.White;
            this.lblCalibrationPosition1.Name = "lblCalibrationPosition1";
            // 
            // lblNode2Version
            // 
            this.lblNode2Version.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblNode2Version, "lblNode2Version");
            this.lblNode2Version.ForeColor = System.Drawing.Color.White;
            this.lblNode2Version.Name = "lblNode2Version";
            // 
            // label49
            // 
            this.label49.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label49, "label49");
            this.label49.ForeColor = System.Drawing.Color.White;
            this.label49.Name = "label49";
            // 
            // label17
            // 
            this.label17.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label17, "label17");
            this.label17.ForeColor = System.Drawing.Color.White;
            this.label17.Name = "label17";
            // 
            // label58
            // 
            this.label58.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label58, "label58");
            this.label58.ForeColor = System.Drawing.Color.White;
            this.label58.Name = "label58";
            // 
            // lblNode3Version
            // 
            this.lblNode3Version.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblNode3Version, "lblNode3Version");
            this.lblNode3Version.ForeColor = System.Drawing.Color.White;
            this.lblNode3Version.Name = "lblNode3Version";
            // 
            // label41
            // 
            this.label41.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label41, "label41");
            this.label41.ForeColor = System.Drawing.Color.White;
            this.label41.Name = "label41";
            // 
            // label20
            // 
            this.label20.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label20, "label20");
            this.label20.ForeColor = System.Drawing.Color.White;
            this.label20.Name = "label20";
            // 
            // lblPotentiometerCalibrationPosition2
            // 
            this.lblPotentiometerCalibrationPosition2.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblPotentiometerCalibrationPosition2, "lblPotentiometerCalibrationPosition2");
            this.lblPotentiometerCalibrationPosition2.ForeColor = System.Drawing.Color.White;
            this.lblPotentiometerCalibrationPosition2.Name = "lblPotentiometerCalibrationPosition2";
            // 
            // lblNode4Version
            // 
            this.lblNode4Version.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblNode4Version, "lblNode4Version");
            this.lblNode4Version.ForeColor = System.Drawing.Color.White;
            this.lblNode4Version.Name = "lblNode4Version";
            // 
            // lblCollimatorCalibration1
            // 
            this.lblCollimatorCalibration1.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblCollimatorCalibration1, "lblCollimatorCalibration1");
            this.lblCollimatorCalibration1.ForeColor = System.Drawing.Color.White;
            this.lblCollimatorCalibration1.Name = "lblCollimatorCalibration1";
            // 
            // label25
            // 
            this.label25.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label25, "label25");
            this.label25.ForeColor = System.Drawing.Color.White;
            this.label25.Name = "label25";
            // 
            // lblCalibrationPosition2
            // 
            this.lblCalibrationPosition2.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblCalibrationPosition2, "lblCalibrationPosition2");
            this.lblCalibrationPosition2.ForeColor = System.Drawing.Color.White;
            this.lblCalibrationPosition2.Name = "lblCalibrationPosition2";
            // 
            // label70
            // 
            this.label70.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label70, "label70");
            this.label70.ForeColor = System.Drawing.Color.White;
            this.label70.Name = "label70";
            // 
            // label51
            // 
            this.label51.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label51, "label51");
            this.label51.ForeColor = System.Drawing.Color.White;
            this.label51.Name = "label51";
            // 
            // lblNode6Version
            // 
            this.lblNode6Version.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblNode6Version, "lblNode6Version");
            this.lblNode6Version.ForeColor = System.Drawing.Color.White;
            this.lblNode6Version.Name = "lblNode6Version";
            // 
            // label60
            // 
            this.label60.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label60, "label60");
            this.label60.ForeColor = System.Drawing.Color.White;
            this.label60.Name = "label60";
            // 
            // lblNode5Version
            // 
            this.lblNode5Version.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblNode5Version, "lblNode5Version");
            this.lblNode5Version.ForeColor = System.Drawing.Color.White;
            this.lblNode5Version.Name = "lblNode5Version";
            // 
            // label43
            // 
            this.label43.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label43, "label43");
            this.label43.ForeColor = System.Drawing.Color.White;
            this.label43.Name = "label43";
            // 
            // lblPotentiometerCalibrationPosition1
            // 
            this.lblPotentiometerCalibrationPosition1.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblPotentiometerCalibrationPosition1, "lblPotentiometerCalibrationPosition1");
            this.lblPotentiometerCalibrationPosition1.ForeColor = System.Drawing.Color.White;
            this.lblPotentiometerCalibrationPosition1.Name = "lblPotentiometerCalibrationPosition1";
            // 
            // lblCollimatorCalibration0
            // 
            this.lblCollimatorCalibration0.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblCollimatorCalibration0, "lblCollimatorCalibration0");
            this.lblCollimatorCalibration0.ForeColor = System.Drawing.Color.White;
            this.lblCollimatorCalibration0.Name = "lblCollimatorCalibration0";
            // 
            // lblCalibrationPosition3
            // 
            this.lblCalibrationPosition3.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblCalibrationPosition3, "lblCalibrationPosition3");
            this.lblCalibrationPosition3.ForeColor = System.Drawing.Color.White;
            this.lblCalibrationPosition3.Name = "lblCalibrationPosition3";
            // 
            // label53
            // 
            this.label53.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label53, "label53");
            this.label53.ForeColor = System.Drawing.Color.White;
            this.label53.Name = "label53";
            // 
            // label62
            // 
            this.label62.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label62, "label62");
            this.label62.ForeColor = System.Drawing.Color.White;
            this.label62.Name = "label62";
            // 
            // label45
            // 
            this.label45.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label45, "label45");
            this.label45.ForeColor = System.Drawing.Color.White;
            this.label45.Name = "label45";
            // 
            // lblPotentiometerCalibrationPosition0
            // 
            this.lblPotentiometerCalibrationPosition0.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblPotentiometerCalibrationPosition0, "lblPotentiometerCalibrationPosition0");
            this.lblPotentiometerCalibrationPosition0.ForeColor = System.Drawing.Color.White;
            this.lblPotentiometerCalibrationPosition0.Name = "lblPotentiometerCalibrationPosition0";
            // 
            // lblCalibrationPosition4
            // 
            this.lblCalibrationPosition4.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblCalibrationPosition4, "lblCalibrationPosition4");
            this.lblCalibrationPosition4.ForeColor = System.Drawing.Color.White;
            this.lblCalibrationPosition4.Name = "lblCalibrationPosition4";
            // 
            // lblClockCalibration
            // 
            this.lblClockCalibration.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblClockCalibration, "lblClockCalibration");
            this.lblClockCalibration.ForeColor = System.Drawing.Color.White;
            this.lblClockCalibration.Name = "lblClockCalibration";
            // 
            // label55
            // 
            this.label55.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label55, "label55");
            this.label55.ForeColor = System.Drawing.Color.White;
            this.label55.Name = "label55";
            // 
            // lblRealTimeClockCalibration
            // 
            this.lblRealTimeClockCalibration.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblRealTimeClockCalibration, "lblRealTimeClockCalibration");
            this.lblRealTimeClockCalibration.ForeColor = System.Drawing.Color.White;
            this.lblRealTimeClockCalibration.Name = "lblRealTimeClockCalibration";
            // 
            // label38
            // 
            this.label38.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label38, "label38");
            this.label38.ForeColor = System.Drawing.Color.White;
            this.label38.Name = "label38";
            // 
            // label56
            // 
            this.label56.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label56, "label56");
            this.label56.ForeColor = System.Drawing.Color.White;
            this.label56.Name = "label56";
            // 
            // label37
            // 
            this.label37.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label37, "label37");
            this.label37.ForeColor = System.Drawing.Color.White;
            this.label37.Name = "label37";
            // 
            // lblXRayVersion
            // 
            this.lblXRayVersion.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblXRayVersion, "lblXRayVersion");
            this.lblXRayVersion.ForeColor = System.Drawing.Color.White;
            this.lblXRayVersion.Name = "lblXRayVersion";
            // 
            // label33
            // 
            this.label33.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label33, "label33");
            this.label33.ForeColor = System.Drawing.Color.White;
            this.label33.Name = "label33";
            // 
            // lblTotalExposuresCount
            // 
            this.lblTotalExposuresCount.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblTotalExposuresCount, "lblTotalExposuresCount");
            this.lblTotalExposuresCount.ForeColor = System.Drawing.Color.White;
            this.lblTotalExposuresCount.Name = "lblTotalExposuresCount";
            // 
            // label31
            // 
            this.label31.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label31, "label31");
            this.label31.ForeColor = System.Drawing.Color.White;
            this.label31.Name = "label31";
            // 
            // lblTotalExposuresEnergy
            // 
            this.lblTotalExposuresEnergy.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblTotalExposuresEnergy, "lblTotalExposuresEnergy");
            this.lblTotalExposuresEnergy.ForeColor = System.Drawing.Color.White;
            this.lblTotalExposuresEnergy.Name = "lblTotalExposuresEnergy";
            // 
            // panbuttonCenterSwitcher
            // 
            this.panbuttonCenterSwitcher.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.panbuttonCenterSwitcher, "panbuttonCenterSwitcher");
            this.panbuttonCenterSwitcher.ForeColor = System.Drawing.Color.White;
            this.panbuttonCenterSwitcher.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonCenterSwitcher.Image")));
            this.panbuttonCenterSwitcher.Name = "panbuttonCenterSwitcher";
            this.panbuttonCenterSwitcher.Selected = true;
            this.panbuttonCenterSwitcher.Click += new System.EventHandler(this.panbuttonCenterSwitcher_Click);
            // 
            // systemCenterSelectionIndicator1
            // 
            resources.ApplyResources(this.systemCenterSelectionIndicator1, "systemCenterSelectionIndicator1");
            this.systemCenterSelectionIndicator1.Name = "systemCenterSelectionIndicator1";
            // 
            // systemCenterSelection1
            // 
            this.systemCenterSelection1.EnableFunctionality = true;
            resources.ApplyResources(this.systemCenterSelection1, "systemCenterSelection1");
            this.systemCenterSelection1.Name = "systemCenterSelection1";
            this.systemCenterSelection1.Selected = true;
            this.systemCenterSelection1.SlideEnabled = true;
            this.systemCenterSelection1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.systemCenterSelection1_MouseUp);
            // 
            // CloseButton
            // 
            this.CloseButton.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.CloseButton, "CloseButton");
            this.CloseButton.ForeColor = System.Drawing.Color.White;
            this.CloseButton.Image = ((System.Drawing.Image)(resources.GetObject("CloseButton.Image")));
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Selected = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            // 
            // ScreenSystemCenter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.panbuttonCenterSwitcher);
            this.Controls.Add(this.lblComponentTitle);
            this.Controls.Add(this.systemCenterSelectionIndicator1);
            this.Controls.Add(this.systemCenterSelection1);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.pnlWorkstation);
            this.Controls.Add(this.pnlVantageTouch);
            this.Controls.Add(this.pnlRTC);
            this.Controls.Add(this.pnlSensor);
            this.Name = "ScreenSystemCenter";
            resources.ApplyResources(this, "$this");
            this.pnlVantageTouch.ResumeLayout(false);
            this.pnlWorkstation.ResumeLayout(false);
            this.pnlSensor.ResumeLayout(false);
            this.pnlRTC.ResumeLayout(false);
            this.pnlRTCServiceOnly.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        public PanButton btnClose;
        private PanButton CloseButton;
        public System.Windows.Forms.Label lblVantageTouchVersion;
        public System.Windows.Forms.Label label2;
        public System.Windows.Forms.Label lblVantageTouchBootLoader;
        public System.Windows.Forms.Label label4;
        public System.Windows.Forms.Label lblVantageTouchOS;
        public System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel pnlVantageTouch;
        private SystemCenterSelectionIndicator systemCenterSelectionIndicator1;
        private System.Windows.Forms.Label lblComponentTitle;
        private System.Windows.Forms.Panel pnlWorkstation;
        public System.Windows.Forms.Label lblWorkstationVersion;
        public System.Windows.Forms.Label lblWorkstationProtocolVersion;
        public System.Windows.Forms.Label label11;
        private System.Windows.Forms.Panel pnlSensor;
        private System.Windows.Forms.Label lblSensorVersionValue;
        private System.Windows.Forms.Label lblSensorVersionTitle;
        private System.Windows.Forms.Label lblSensorCalibrationTimestamp;
        private System.Windows.Forms.Label lblSensorCommStatusTitle;
        private System.Windows.Forms.Label lblSensorCalibrationStatusValue;
        private System.Windows.Forms.Label lblSensorSerialValue;
        private System.Windows.Forms.Label lblSensorTypeValue;
        private System.Windows.Forms.Label lblSensorStatusTitle;
        private System.Windows.Forms.Label lblSensorSerialTitle;
        private System.Windows.Forms.Label lblSensorTypeTitle;
        private System.Windows.Forms.Panel pnlRTC;
        private System.Windows.Forms.Label lblRealTimeVersion;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label lblClockCalibration;
        private System.Windows.Forms.Label lblRealTimeClockCalibration;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label lblNode6Version;
        private System.Windows.Forms.Label lblNode5Version;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label lblNode4Version;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label lblNode3Version;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label lblNode2Version;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label lblNode1Version;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label lblNode0Version;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label lblTotalExposuresEnergy;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.Label lblTotalExposuresCount;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.Label lblRealTimeBootupsCount;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.Label lblXRayVersion;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.Label label38;
        private System.Windows.Forms.Label lblCalibrationPosition0;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.Label lblPotentiometerCalibrationPosition3;
        private System.Windows.Forms.Label label49;
        private System.Windows.Forms.Label lblPotentiometerCalibrationPosition2;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.Label lblPotentiometerCalibrationPosition1;
        private System.Windows.Forms.Label label53;
        private System.Windows.Forms.Label lblPotentiometerCalibrationPosition0;
        private System.Windows.Forms.Label label55;
        private System.Windows.Forms.Label label56;
        private System.Windows.Forms.Label lblCalibrationPosition4;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.Label lblCalibrationPosition3;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.Label lblCalibrationPosition2;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.Label lblCalibrationPosition1;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.Label lblCollimatorCalibration3;
        private System.Windows.Forms.Label label47;
        private System.Windows.Forms.Label lblCollimatorCalibration2;
        private System.Windows.Forms.Label label58;
        private System.Windows.Forms.Label lblCollimatorCalibration1;
        private System.Windows.Forms.Label label60;
        private System.Windows.Forms.Label lblCollimatorCalibration0;
        private System.Windows.Forms.Label label62;
        private System.Windows.Forms.Label label63;
        public SystemCenterSelection systemCenterSelection1;
        private PanButton panbuttonCenterSwitcher;
        private System.Windows.Forms.Label lblProtocolVersion;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label70;
        private System.Windows.Forms.Panel pnlRTCServiceOnly;
        public System.Windows.Forms.Label label1;
    }
}
