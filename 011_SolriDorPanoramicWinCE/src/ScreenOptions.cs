/*
 * Builds the options screen of the panel as a user control: the constructor fills the labels with
 * translated text and gives most buttons shared images from VTouchCommon. Button handlers either
 * switch screens by setting Screens.CurrentScreen and then calling Screens.SendPanelChange, or
 * send a StmUserAction signal through CMManager.ControlModule. SetDemoMode and SetLimitedMode let
 * outside code change which buttons appear selected. Choosing a language maps the combo text to a
 * culture key, sends it to the control module and calls ChangeLanguage, which saves the setting,
 * blanks the screen, switches Translator's culture and asks for a refresh.
 */
namespace SolriDor.Panoramic.WinCE
{
  using System;
  using System.Data;
  using System.Drawing;
  using System.Windows.Forms;
  using System.ComponentModel;
  using System.Globalization;
  using System.Threading;

  using SolriDor.ProductPAN;
  using SolriDor.Panoramic.ControlModuleManager;  

  public class ScreenOptions : System.Windows.Forms.UserControl
  {
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Starts true so that the first SelectedValueChanged of the language combo is consumed without
    /// sending anything; being public, other code can set it back to true to suppress the next
    /// change as well.
    /// </summary>
    public bool IsFirstLanguageSet = true;

    public ScreenOptions()
    {
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();

      // One try covers every step, so a throw from Translator or from loading images skips all the
      // assignments after it; the affected labels and buttons keep what InitializeComponent gave
      // them.
      try
      {
        lblAudioLevel.Text = Translator.GetString("UI_LBL_AUDIOLEVEL");
        lblClickSound.Text = Translator.GetString("UI_LBL_CLICK");
        lblDemo.Text = Translator.GetString("UI_LBL_DEMOMODE");
        lblLanguage.Text = Translator.GetString("UI_LBL_LANGUAGE");

        // make sure grayscale images are loaded
        if (!VTouchCommon.IsGrayscaleImagesLoaded)
        {
          VTouchCommon.LoadGrayscaleImages();
        }

        // These buttons share the same extra-wide image objects held by VTouchCommon, so they must
        // stay loaded for the life of the screen.
        btnkVmAProperties.Image = VTouchCommon.ImageButtonExtraWide;
        btnkVmAProperties.ImagePressed = VTouchCommon.ImageButtonExtraWidePressed;
        btnkVmAProperties.ImageNotSelected = VTouchCommon.ImageButtonExtraWideNotSelected;

        btnMessageCenter.Image = VTouchCommon.ImageButtonExtraWide;
        btnMessageCenter.ImagePressed = VTouchCommon.ImageButtonExtraWidePressed;
        btnMessageCenter.ImageNotSelected = VTouchCommon.ImageButtonExtraWideNotSelected;

        btnProfileProperties.Image = VTouchCommon.ImageButtonExtraWide;
        btnProfileProperties.ImagePressed = VTouchCommon.ImageButtonExtraWidePressed;
        btnProfileProperties.ImageNotSelected = VTouchCommon.ImageButtonExtraWideNotSelected;

        btnRecallLastImage.Image = VTouchCommon.ImageButtonExtraWide;
        btnRecallLastImage.ImagePressed = VTouchCommon.ImageButtonExtraWidePressed;
        btnRecallLastImage.ImageNotSelected = VTouchCommon.ImageButtonExtraWideNotSelected;

        panbuttonSystemCenter.Image = VTouchCommon.ImageButtonExtraWide;
        panbuttonSystemCenter.ImagePressed = VTouchCommon.ImageButtonExtraWidePressed;
        panbuttonSystemCenter.ImageNotSelected = VTouchCommon.ImageButtonExtraWideNotSelected;

        btnTouchCalibration.Image = VTouchCommon.ImageButtonExtraWide;
        btnTouchCalibration.ImagePressed = VTouchCommon.ImageButtonExtraWidePressed;
        btnTouchCalibration.ImageNotSelected = VTouchCommon.ImageButtonExtraWideNotSelected;

        // The close button alone uses the narrower wide image set.
        btnClose.Image = VTouchCommon.ImageButtonWide;
        btnClose.ImagePressed = VTouchCommon.ImageButtonWidePressed;
        btnClose.ImageNotSelected = VTouchCommon.ImageButtonWideNotSelected;
      }
      catch (Exception)
      {
        ; // simply ignore error, just don't draw the images.
      }

    }

    private void btnTouchCalibration_Click(object sender, System.EventArgs e)
    {
    }

    private void btnRecallLastImage_Click(object sender, System.EventArgs e)
    {
      // always recall last image
      CMManager.ControlModule.OnSignalToStm(StmUserAction.RecallLastImageSetup);
    }

    /// <summary>
    /// The configuration is saved before SetupExit is signalled, so the settings on disk are
    /// current by the time the exit is handled.
    /// </summary>
    private void btnClose_Click(object sender, System.EventArgs e)
    {
      // save config before leaving options screen
      ModuleConfiguration.Save();

      CMManager.ControlModule.OnSignalToStm(StmUserAction.SetupExit);
    }


    private void btnHelp_Click(object sender, System.EventArgs e)
    {

    }

    private void btnService_Click(object sender, System.EventArgs e)
    {
      // Leads to the password screen, not a service screen, so service access passes through it
      // first.
      Screens.CurrentScreen = PanScreens.PasswordScreen;
      Screens.SendPanelChange();

    }

    private void cbSetupSounds_SelectedIndexChanged(object sender, System.EventArgs e)
    {

    }

    private void tbSetupAudio_ValueChanged(object sender, System.EventArgs e)
    {

    }

    private void btnProfileProperties_Click(object sender, System.EventArgs e)
    {
      Screens.CurrentScreen = PanScreens.ProfilePropertiesScreen;
      Screens.SendPanelChange();
    }

    private void btnDisplaySensorInfo_Click(object sender, System.EventArgs e)
    {
      Screens.CurrentScreen = PanScreens.DisplaySensorInfoScreen;
      Screens.SendPanelChange();
    }

    private void btnkVmAProperties_Click(object sender, System.EventArgs e)
    {
      Screens.CurrentScreen = PanScreens.kVmAPropertiesScreen;
      Screens.SendPanelChange();
    }

    /// <summary>
    /// The two branches mirror each other: in demo mode the recall button is deselected and the
    /// demo label is shown, otherwise the recall button is selected and the label hidden.
    /// </summary>
    public void SetDemoMode( bool demo )
    {
      if ( demo )
      {
        btnRecallLastImage.Selected = false;
        lblDemo.Visible = true;
      }
      else
      {
        btnRecallLastImage.Selected = true;
        lblDemo.Visible = false;
      }
    }

    /// <summary>
    /// Limited mode deselects the service button; normal mode selects it again.
    /// </summary>
    public void SetLimitedMode( bool limited )
    {
      if ( limited )
      {
        btnService.Selected = false;
      }
      else
      {
        btnService.Selected = true;
      }
    }

    private void btnMessageCenter_Click(object sender, System.EventArgs e)
    {
      Screens.CurrentScreen = PanScreens.MessageCenter;
      Screens.SendPanelChange();
    }

    private void panbuttonFinish_MouseDown( object sender, MouseEventArgs e )
    {

    }

    /// <summary>
    /// This handler is attached to panbuttonSystemCenter's Click in InitializeComponent and opens
    /// the help screen.
    /// </summary>
    private void panbuttonHelp_Click(object sender, System.EventArgs e)
    {
      Screens.CurrentScreen = PanScreens.HelpScreen;
      Screens.SendPanelChange();      
    }

    private void cbSetupLanguage_KeyPress(object sender, KeyPressEventArgs e)
    {
      e.Handled = true;
    }

    private void cbSetupLanguage_SelectedValueChanged (object sender, EventArgs e)
    {
      cbSetupLanguage.Refresh();

      // The first change after construction only clears the flag and returns, so no language
      // message is sent for it.
      if(this.IsFirstLanguageSet == true)
      {
        this.IsFirstLanguageSet = false;
        return;
      }

      string culture = "";
      // Reverse lookup: IndexOfValue finds where the shown text sits among the values, and the key
      // at that same position is the culture; for example, if the selected text is the third
      // value, index 2 gives the third key. If the text is not among the values, the index is -1.
      culture = Translator.SupportedLanguages.Keys[Translator.SupportedLanguages.IndexOfValue(cbSetupLanguage.SelectedItem.ToString())].ToString();

      //The default language
      if(culture == "")
        culture = "en";

      // Picking the language already stored in the configuration does nothing, so no message or
      // redraw happens for it.
      if ( culture != ModuleConfiguration.General.Language )
      {
        // update stm with new language
        CMManager.ControlModule.SendMessage( "Language=" + culture );

        // change UIIR control module's language
        ChangeLanguage( culture );
      }
    }

    /// <summary>
    /// Saves first, so the stored language is already the new one before the screen is rebuilt; the
    /// 500 ms sleep blocks the UI thread for that time.
    /// </summary>
    public void ChangeLanguage( string culture )
    {
      // save new translator; on next load, should coorespond to this value
      ModuleConfiguration.General.Language = culture;
      ModuleConfiguration.Save();

      Thread.Sleep( 500 );

      // let everyone know we are changing screen
      foreach ( Control control in Controls )
        control.Visible = false;
      // Update paints at once, so the hidden controls are erased before the loading text is drawn
      // straight onto the control's surface.
      Update();

      // change culture to new setting
      Translator.CurrentCulture = new System.Globalization.CultureInfo(culture);

      // draw loading screen, since we are still drawing all the old controls
      Graphics g = CreateGraphics();
      // The text is centred: x is half the width minus half the text width, so on a width of 800
      // with text 200 wide, x = 400 − 100 = 300.
      SizeF s = g.MeasureString( Translator.GetString( "UI_LOAD_LANGUAGE" ), lblAudioLevel.Font );
      g.DrawString( Translator.GetString( "UI_LOAD_LANGUAGE" ), lblAudioLevel.Font, new SolidBrush( Color.White ), this.Width / 2 - s.Width / 2,
        this.Height / 2 - s.Height / 2 );
      
      // Signalled last, once the saved setting and Translator.CurrentCulture both hold the new
      // culture.
      CMManager.ControlModule.OnSignalToStm(StmUserAction.RefreshLanguageSettings);
    }


    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // Contained components are disposed only on an explicit Dispose, not when called from a
      // finalizer.
      if ( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScreenOptions));
      this.pictureBox3 = new System.Windows.Forms.PictureBox();
      this.lblClickSound = new System.Windows.Forms.Label();
      this.cbSetupLanguage = new System.Windows.Forms.ComboBox();
      this.lblLanguage = new System.Windows.Forms.Label();
      this.cbSetupSounds = new System.Windows.Forms.ComboBox();
      this.tbSetupAudio = new System.Windows.Forms.TrackBar();
      this.lblAudioLevel = new System.Windows.Forms.Label();
      this.lblDemo = new System.Windows.Forms.Label();
      this.panbuttonDosage = new SolriDor.Panoramic.WinCE.PanButton();
      this.panbuttonSpineCompensation = new SolriDor.Panoramic.WinCE.PanButton();
      this.panbuttonSlideControls = new SolriDor.Panoramic.WinCE.PanButton();
      this.panbuttonSystemCenter = new SolriDor.Panoramic.WinCE.PanButton();
      this.btnMessageCenter = new SolriDor.Panoramic.WinCE.PanButton();
      this.btnTouchCalibration = new SolriDor.Panoramic.WinCE.PanButton();
      this.btnClose = new SolriDor.Panoramic.WinCE.PanButton();
      this.btnService = new SolriDor.Panoramic.WinCE.PanButton();
      this.btnkVmAProperties = new SolriDor.Panoramic.WinCE.PanButton();
      this.btnProfileProperties = new SolriDor.Panoramic.WinCE.PanButton();
      this.btnRecallLastImage = new SolriDor.Panoramic.WinCE.PanButton();
      this.SuspendLayout();
      // 
      // pictureBox3
      // 
      resources.ApplyResources(this.pictureBox3, "pictureBox3");
      this.pictureBox3.Name = "pictureBox3";
      // 
      // lblClickSound
      // 
      resources.ApplyResources(this.lblClickSound, "lblClickSound");
      this.lblClickSound.ForeColor = System.Drawing.Color.White;
      this.lblClickSound.Name = "lblClickSound";
      // 
      // cbSetupLanguage
      // 
      this.cbSetupLanguage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
      this.cbSetupLanguage.DisplayMember = "0";
      resources.ApplyResources(this.cbSetupLanguage, "cbSetupLanguage");
      this.cbSetupLanguage.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
      this.cbSetupLanguage.Name = "cbSetupLanguage";
      this.cbSetupLanguage.ValueMember = "0";
      this.cbSetupLanguage.SelectedValueChanged += new System.EventHandler(this.cbSetupLanguage_SelectedValueChanged);
      // 
      // lblLanguage
      // 
      resources.ApplyResources(this.lblLanguage, "lblLanguage");
      this.lblLanguage.ForeColor = System.Drawing.Color.White;
      this.lblLanguage.Name = "lblLanguage";
      // 
      // cbSetupSounds
      // 
      this.cbSetupSounds.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
      this.cbSetupSounds.DisplayMember = "0";
      resources.ApplyResources(this.cbSetupSounds, "cbSetupSounds");
      this.cbSetupSounds.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
      this.cbSetupSounds.Name = "cbSetupSounds";
      this.cbSetupSounds.ValueMember = "0";
      this.cbSetupSounds.SelectedIndexChanged += new System.EventHandler(this.cbSetupSounds_SelectedIndexChanged);
      // 
      // tbSetupAudio
      // 
      this.tbSetupAudio.LargeChange = 1;
      resources.ApplyResources(this.tbSetupAudio, "tbSetupAudio");
      this.tbSetupAudio.Maximum = 6;
      this.tbSetupAudio.Minimum = 1;
      this.tbSetupAudio.Name = "tbSetupAudio";
      this.tbSetupAudio.TickFrequency = 5;
      this.tbSetupAudio.TickStyle = System.Windows.Forms.TickStyle.Both;
      this.tbSetupAudio.Value = 1;
      this.tbSetupAudio.ValueChanged += new System.EventHandler(this.tbSetupAudio_ValueChanged);
      // 
      // lblAudioLevel
      // 
      resources.ApplyResources(this.lblAudioLevel, "lblAudioLevel");
      this.lblAudioLevel.ForeColor = System.Drawing.Color.White;
      this.lblAudioLevel.Name = "lblAudioLevel";
      // 
      // lblDemo
      // 
      resources.ApplyResources(this.lblDemo, "lblDemo");
      this.lblDemo.ForeColor = System.Drawing.Color.White;
      this.lblDemo.Name = "lblDemo";
      // 
      // panbuttonDosage
      // 
      this.panbuttonDosage.BackColor = System.Drawing.Color.Black;
      this.panbuttonDosage.BorderColor = System.Drawing.Color.Red;
      this.panbuttonDosage.BorderWidth = 1;
      this.panbuttonDosage.ColorEnd = System.Drawing.Color.Blue;
      this.panbuttonDosage.ColorStart = System.Drawing.Color.Red;
      this.panbuttonDosage.DarkenAmount = 0.33;
      resources.ApplyResources(this.panbuttonDosage, "panbuttonDosage");
      this.panbuttonDosage.ForeColor = System.Drawing.Color.White;
      this.panbuttonDosage.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonDosage.Image")));
      this.panbuttonDosage.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonDosage.ImagePressed")));
      this.panbuttonDosage.Name = "panbuttonDosage";
      this.panbuttonDosage.OffsetEnd = 0;
      this.panbuttonDosage.OffsetStart = 0;
      this.panbuttonDosage.Selected = true;
      this.panbuttonDosage.ShowKnob = false;
      this.panbuttonDosage.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
      this.panbuttonDosage.TextSecondary = "";
      this.panbuttonDosage.TextSecondaryColor = System.Drawing.Color.SteelBlue;
      this.panbuttonDosage.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
      this.panbuttonDosage.ToggleButton = true;
      // 
      // panbuttonSpineCompensation
      // 
      this.panbuttonSpineCompensation.BackColor = System.Drawing.Color.Black;
      this.panbuttonSpineCompensation.BorderColor = System.Drawing.Color.Red;
      this.panbuttonSpineCompensation.BorderWidth = 1;
      this.panbuttonSpineCompensation.ColorEnd = System.Drawing.Color.Blue;
      this.panbuttonSpineCompensation.ColorStart = System.Drawing.Color.Red;
      this.panbuttonSpineCompensation.DarkenAmount = 0.33;
      resources.ApplyResources(this.panbuttonSpineCompensation, "panbuttonSpineCompensation");
      this.panbuttonSpineCompensation.ForeColor = System.Drawing.Color.White;
      this.panbuttonSpineCompensation.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonSpineCompensation.Image")));
      this.panbuttonSpineCompensation.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonSpineCompensation.ImagePressed")));
      this.panbuttonSpineCompensation.Name = "panbuttonSpineCompensation";
      this.panbuttonSpineCompensation.OffsetEnd = 0;
      this.panbuttonSpineCompensation.OffsetStart = 0;
      this.panbuttonSpineCompensation.Selected = true;
      this.panbuttonSpineCompensation.ShowKnob = false;
      this.panbuttonSpineCompensation.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
      this.panbuttonSpineCompensation.TextSecondary = "";
      this.panbuttonSpineCompensation.TextSecondaryColor = System.Drawing.Color.SteelBlue;
      this.panbuttonSpineCompensation.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
      this.panbuttonSpineCompensation.ToggleButton = true;
      // 
      // panbuttonSlideControls
      // 
      this.panbuttonSlideControls.BackColor = System.Drawing.Color.Black;
      this.panbuttonSlideControls.BorderColor = System.Drawing.Color.Red;
      this.panbuttonSlideControls.BorderWidth = 1;
      this.panbuttonSlideControls.ColorEnd = System.Drawing.Color.Blue;
      this.panbuttonSlideControls.ColorStart = System.Drawing.Color.Red;
      this.panbuttonSlideControls.DarkenAmount = 0.33;
      resources.ApplyResources(this.panbuttonSlideControls, "panbuttonSlideControls");
      this.panbuttonSlideControls.ForeColor = System.Drawing.Color.White;
      this.panbuttonSlideControls.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonSlideControls.Image")));
      this.panbuttonSlideControls.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonSlideControls.ImagePressed")));
      this.panbuttonSlideControls.Name = "panbuttonSlideControls";
      this.panbuttonSlideControls.OffsetEnd = 0;
      this.panbuttonSlideControls.OffsetStart = 0;
      this.panbuttonSlideControls.Selected = true;
      this.panbuttonSlideControls.ShowKnob = false;
      this.panbuttonSlideControls.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
      this.panbuttonSlideControls.TextSecondary = "";
      this.panbuttonSlideControls.TextSecondaryColor = System.Drawing.Color.SteelBlue;
      this.panbuttonSlideControls.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
      this.panbuttonSlideControls.ToggleButton = true;
      // 
      // panbuttonSystemCenter
      // 
      this.panbuttonSystemCenter.BackColor = System.Drawing.Color.Black;
      this.panbuttonSystemCenter.BorderColor = System.Drawing.Color.Red;
      this.panbuttonSystemCenter.BorderWidth = 1;
      this.panbuttonSystemCenter.ColorEnd = System.Drawing.Color.Blue;
      this.panbuttonSystemCenter.ColorStart = System.Drawing.Color.Red;
      this.panbuttonSystemCenter.DarkenAmount = 0.33;
      resources.ApplyResources(this.panbuttonSystemCenter, "panbuttonSystemCenter");
      this.panbuttonSystemCenter.ForeColor = System.Drawing.Color.White;
      this.panbuttonSystemCenter.Name = "panbuttonSystemCenter";
      this.panbuttonSystemCenter.OffsetEnd = 0;
      this.panbuttonSystemCenter.OffsetStart = 0;
      this.panbuttonSystemCenter.Selected = true;
      this.panbuttonSystemCenter.ShowKnob = false;
      this.panbuttonSystemCenter.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
      this.panbuttonSystemCenter.TextLocalized = true;
      this.panbuttonSystemCenter.TextSecondary = "";
      this.panbuttonSystemCenter.TextSecondaryColor = System.Drawing.Color.SteelBlue;
      this.panbuttonSystemCenter.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
      this.panbuttonSystemCenter.TextShadow = false;
      this.panbuttonSystemCenter.Click += new System.EventHandler(this.panbuttonHelp_Click);
      // 
      // btnMessageCenter
      // 
      this.btnMessageCenter.BackColor = System.Drawing.Color.Black;
      this.btnMessageCenter.BorderColor = System.Drawing.Color.Red;
      this.btnMessageCenter.BorderWidth = 1;
      this.btnMessageCenter.ColorEnd = System.Drawing.Color.Blue;
      this.btnMessageCenter.ColorStart = System.Drawing.Color.Red;
      this.btnMessageCenter.DarkenAmount = 0.33;
      resources.ApplyResources(this.btnMessageCenter, "btnMessageCenter");
      this.btnMessageCenter.ForeColor = System.Drawing.Color.White;
      this.btnMessageCenter.Name = "btnMessageCenter";
      this.btnMessageCenter.OffsetEnd = 0;
      this.btnMessageCenter.OffsetStart = 0;
      this.btnMessageCenter.Selected = true;
      this.btnMessageCenter.ShowKnob = false;
      this.btnMessageCenter.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
      this.btnMessageCenter.TextLocalized = true;
      this.btnMessageCenter.TextSecondary = "";
      this.btnMessageCenter.TextSecondaryColor = System.Drawing.Color.SteelBlue;
      this.btnMessageCenter.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
      this.btnMessageCenter.TextShadow = false;
      this.btnMessageCenter.Click += new System.EventHandler(this.btnMessageCenter_Click);
      // 
      // btnTouchCalibration
      // 
      this.btnTouchCalibration.BackColor = System.Drawing.Color.Black;
      this.btnTouchCalibration.BorderColor = System.Drawing.Color.Red;
      this.btnTouchCalibration.BorderWidth = 1;
      this.btnTouchCalibration.ColorEnd = System.Drawing.Color.Blue;
      this.btnTouchCalibration.ColorStart = System.Drawing.Color.Red;
      this.btnTouchCalibration.DarkenAmount = 0.33;
      resources.ApplyResources(this.btnTouchCalibration, "btnTouchCalibration");
      this.btnTouchCalibration.ForeColor = System.Drawing.Color.White;
      this.btnTouchCalibration.Name = "btnTouchCalibration";
      this.btnTouchCalibration.OffsetEnd = 0;
      this.btnTouchCalibration.OffsetStart = 0;
      this.btnTouchCalibration.Selected = true;
      this.btnTouchCalibration.ShowKnob = false;
      this.btnTouchCalibration.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
      this.btnTouchCalibration.TextLocalized = true;
      this.btnTouchCalibration.TextSecondary = "";
      this.btnTouchCalibration.TextSecondaryColor = System.Drawing.Color.SteelBlue;
      this.btnTouchCalibration.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
      this.btnTouchCalibration.TextShadow = false;
      this.btnTouchCalibration.Click += new System.EventHandler(this.btnTouchCalibration_Click);
      // 
      // btnClose
      // 
      this.btnClose.BackColor = System.Drawing.Color.Black;
      this.btnClose.BorderColor = System.Drawing.Color.Red;
      this.btnClose.BorderWidth = 1;
      this.btnClose.ColorEnd = System.Drawing.Color.Blue;
      this.btnClose.ColorStart = System.Drawing.Color.Red;
      this.btnClose.DarkenAmount = 0.33;
      resources.ApplyResources(this.btnClose, "btnClose");
      this.btnClose.ForeColor = System.Drawing.Color.White;
      this.btnClose.Name = "btnClose";
      this.btnClose.OffsetEnd = 0;
      this.btnClose.OffsetStart = 0;
      this.btnClose.Selected = true;
      this.btnClose.ShowKnob = false;
      this.btnClose.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
      this.btnClose.TextLocalized = true;
      this.btnClose.TextSecondary = "";
      this.btnClose.TextSecondaryColor = System.Drawing.Color.SteelBlue;
      this.btnClose.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
      this.btnClose.TextShadow = false;
      this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
      // 
      // btnService
      // 
      this.btnService.BackColor = System.Drawing.Color.Black;
      this.btnService.BorderColor = System.Drawing.Color.Red;
      this.btnService.BorderWidth = 1;
      this.btnService.ColorEnd = System.Drawing.Color.Blue;
      this.btnService.ColorStart = System.Drawing.Color.Red;
      this.btnService.DarkenAmount = 0.33;
      resources.ApplyResources(this.btnService, "btnService");
      this.btnService.ForeColor = System.Drawing.Color.White;
      this.btnService.Image = ((System.Drawing.Image)(resources.GetObject("btnService.Image")));
      this.btnService.ImageNotSelected = ((System.Drawing.Image)(resources.GetObject("btnService.ImageNotSelected")));
      this.btnService.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnService.ImagePressed")));
      this.btnService.Name = "btnService";
      this.btnService.OffsetEnd = 0;
      this.btnService.OffsetStart = 0;
      this.btnService.Selected = true;
      this.btnService.ShowKnob = false;
      this.btnService.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
      this.btnService.TextSecondary = "";
      this.btnService.TextSecondaryColor = System.Drawing.Color.SteelBlue;
      this.btnService.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
      this.btnService.TextShadow = false;
      this.btnService.Click += new System.EventHandler(this.btnService_Click);
      // 
      // btnkVmAProperties
      // 
      this.btnkVmAProperties.BackColor = System.Drawing.Color.Black;
      this.btnkVmAProperties.BorderColor = System.Drawing.Color.Red;
      this.btnkVmAProperties.BorderWidth = 1;
      this.btnkVmAProperties.ColorEnd = System.Drawing.Color.Blue;
      this.btnkVmAProperties.ColorStart = System.Drawing.Color.Red;
      this.btnkVmAProperties.DarkenAmount = 0.33;
      resources.ApplyResources(this.btnkVmAProperties, "btnkVmAProperties");
      this.btnkVmAProperties.ForeColor = System.Drawing.Color.White;
      this.btnkVmAProperties.Name = "btnkVmAProperties";
      this.btnkVmAProperties.OffsetEnd = 0;
      this.btnkVmAProperties.OffsetStart = 0;
      this.btnkVmAProperties.Selected = true;
      this.btnkVmAProperties.ShowKnob = false;
      this.btnkVmAProperties.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
      this.btnkVmAProperties.TextLocalized = true;
      this.btnkVmAProperties.TextSecondary = "";
      this.btnkVmAProperties.TextSecondaryColor = System.Drawing.Color.SteelBlue;
      this.btnkVmAProperties.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
      this.btnkVmAProperties.TextShadow = false;
      this.btnkVmAProperties.Click += new System.EventHandler(this.btnkVmAProperties_Click);
      // 
      // btnProfileProperties
      // 
      this.btnProfileProperties.BackColor = System.Drawing.Color.Black;
      this.btnProfileProperties.BorderColor = System.Drawing.Color.Red;
      this.btnProfileProperties.BorderWidth = 1;
      this.btnProfileProperties.ColorEnd = System.Drawing.Color.Blue;
      this.btnProfileProperties.ColorStart = System.Drawing.Color.Red;
      this.btnProfileProperties.DarkenAmount = 0.33;
      resources.ApplyResources(this.btnProfileProperties, "btnProfileProperties");
      this.btnProfileProperties.ForeColor = System.Drawing.Color.White;
      this.btnProfileProperties.Name = "btnProfileProperties";
      this.btnProfileProperties.OffsetEnd = 0;
      this.btnProfileProperties.OffsetStart = 0;
      this.btnProfileProperties.Selected = true;
      this.btnProfileProperties.ShowKnob = false;
      this.btnProfileProperties.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
      this.btnProfileProperties.TextLocalized = true;
      this.btnProfileProperties.TextSecondary = "";
      this.btnProfileProperties.TextSecondaryColor = System.Drawing.Color.SteelBlue;
      this.btnProfileProperties.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
      this.btnProfileProperties.TextShadow = false;
      this.btnProfileProperties.Click += new System.EventHandler(this.btnProfileProperties_Click);
      // 
      // btnRecallLastImage
      // 
      this.btnRecallLastImage.BackColor = System.Drawing.Color.Black;
      this.btnRecallLastImage.BorderColor = System.Drawing.Color.Red;
      this.btnRecallLastImage.BorderWidth = 1;
      this.btnRecallLastImage.ColorEnd = System.Drawing.Color.Blue;
      this.btnRecallLastImage.ColorStart = System.Drawing.Color.Red;
      this.btnRecallLastImage.DarkenAmount = 0.33;
      resources.ApplyResources(this.btnRecallLastImage, "btnRecallLastImage");
      this.btnRecallLastImage.ForeColor = System.Drawing.Color.White;
      this.btnRecallLastImage.Name = "btnRecallLastImage";
      this.btnRecallLastImage.OffsetEnd = 0;
      this.btnRecallLastImage.OffsetStart = 0;
      this.btnRecallLastImage.Selected = true;
      this.btnRecallLastImage.ShowKnob = false;
      this.btnRecallLastImage.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
      this.btnRecallLastImage.TextLocalized = true;
      this.btnRecallLastImage.TextSecondary = "";
      this.btnRecallLastImage.TextSecondaryColor = System.Drawing.Color.SteelBlue;
      this.btnRecallLastImage.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
      this.btnRecallLastImage.TextShadow = false;
      this.btnRecallLastImage.Click += new System.EventHandler(this.btnRecallLastImage_Click);
      // 
      // ScreenOptions
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.BackColor = System.Drawing.Color.Black;
      this.Controls.Add(this.panbuttonDosage);
      this.Controls.Add(this.panbuttonSpineCompensation);
      this.Controls.Add(this.panbuttonSlideControls);
      this.Controls.Add(this.panbuttonSystemCenter);
      this.Controls.Add(this.btnMessageCenter);
      this.Controls.Add(this.lblDemo);
      this.Controls.Add(this.pictureBox3);
      this.Controls.Add(this.btnTouchCalibration);
      this.Controls.Add(this.lblClickSound);
      this.Controls.Add(this.btnClose);
      this.Controls.Add(this.cbSetupLanguage);
      this.Controls.Add(this.btnService);
      this.Controls.Add(this.lblLanguage);
      this.Controls.Add(this.btnkVmAProperties);
      this.Controls.Add(this.cbSetupSounds);
      this.Controls.Add(this.btnProfileProperties);
      this.Controls.Add(this.tbSetupAudio);
      this.Controls.Add(this.btnRecallLastImage);
      this.Controls.Add(this.lblAudioLevel);
      this.Name = "ScreenOptions";
      resources.ApplyResources(this, "$this");
      this.ResumeLayout(false);
    }
    #endregion

    public PictureBox pictureBox3;
    public PanButton btnTouchCalibration;
    public Label lblClickSound;
    public PanButton btnClose;
    public ComboBox cbSetupLanguage;
    public PanButton btnService;
    public Label lblLanguage;
    public PanButton btnkVmAProperties;
    public ComboBox cbSetupSounds;
    public PanButton btnProfileProperties;
    /// <summary>
    /// The designer limits this track bar to values 1 through 6, moving one step per large change.
    /// </summary>
    public TrackBar tbSetupAudio;
    public PanButton btnRecallLastImage;
    public Label lblAudioLevel;
    /// <summary>
    /// Unlike the other controls this label is private; only SetDemoMode changes whether it is
    /// visible.
    /// </summary>
    private Label lblDemo;
    public PanButton btnMessageCenter;
    public PanButton panbuttonSystemCenter;
    public PanButton panbuttonSlideControls;
    public PanButton panbuttonSpineCompensation;
    public PanButton panbuttonDosage;
  }
}
