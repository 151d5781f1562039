using System;
/**
 * This code is generated from the SolriDor.Panoramic.Plugins.Generator.
 *
 * Changes to this file will be overwritten next time it is generated.
 */

/// <summary>
/// SolriDor.Panoramic.WinCE
/// </summary>
namespace SolriDor.Panoramic.WinCE
{
   /// <summary>
   /// Both methods have the (sender, args) signature of an event handler, so a screen implementing
   /// this can attach them to service events. STM parameter data and wizard commands travel in
   /// separate argument types.
   /// </summary>
   public interface IServiceScreen
   {
      /// <summary>
      /// Receives the STM device and maintenance parameter sets carried by StmServiceMessageArgs.
      /// </summary>
      void OnStmServiceMessage(object sender, StmServiceMessageArgs args);
      /// <summary>
      /// Receives wizard commands and procedures; both Command and Procedure are None when the
      /// sender set neither.
      /// </summary>
      void OnServiceMessage(object sender, ServiceMessageArgs args);
   }

   /// <summary>
   /// Follows the (sender, args) event-handler pattern, so any method with this signature can be
   /// attached to an event of this delegate type.
   /// </summary>
   public delegate void PanScreenMessageHandler(object sender, PanScreenMessageArgs e);

   /// <summary>
   /// Specifies the window flags to WinCE
   /// 
   /// Used to specify the Form (i.e. typically PE.Panoramic.WinForm) when calling SetWindowPos
   /// 
   /// Bit Flags!
   /// </summary>
   [Flags]
   public enum WindowSizingPositioningFlags : int
   {
      /// <summary>
      /// SWP_NOSIZE
      /// </summary>
   	SWP_NOSIZE = 0x0001,

      /// <summary>
      /// SWP_NOMOVE
      /// </summary>
   	SWP_NOMOVE = 0x0002,

      /// <summary>
      /// SWP_NOZORDER
      /// </summary>
   	SWP_NOZORDER = 0x0004,

      /// <summary>
      /// SWP_NOACTIVATE
      /// </summary>
   	SWP_NOACTIVATE = 0x0010,

      /// <summary>
      /// SWP_FRAMECHANGED
      /// </summary>
   	SWP_FRAMECHANGED = 0x0020
   }


   /// <summary>
   /// Parameters to the WinCE GetWindowLong\SetWindowLong function calls
   /// 
   /// Signed numbers
   /// </summary>
   public enum WindowMemoryOffset : int
   {
      /// <summary>
      /// GWL_STYLE
      /// </summary>
   	GWL_STYLE = -16,

      /// <summary>
      /// GWL_EXSTYLE
      /// </summary>
   	GWL_EXSTYLE = -20
   }

   /// <summary>
   /// Specifies an extended window style to WinCE
   /// 
   /// Used to specify the Form (i.e. typically PE.Panoramic.WinForm) when calling SetWindowLong
   /// 
   /// Bit Flags!
   /// </summary>
   [Flags]
   public enum WindowStylesExtended : int
   {
      /// <summary>
      /// WS_EX_CLIENTEDGE
      /// </summary>
   	WS_EX_CLIENTEDGE = 0x00000200
   }
   /// <summary>
   /// Specifies a window style to WinCE
   /// 
   /// Used to specify the Form (i.e. typically PE.Panoramic.WinForm) when calling SetWindowLong
   /// 
   /// Bit Flags!
   /// </summary>
   [Flags]
   public enum WindowStyles:int
   {
      /// <summary>
      /// WS_BORDER
      /// </summary>
   	WS_BORDER = 0x00800000
   }
   /// <summary>
   /// the Panoramic screens
   /// </summary>
   public enum PanScreens : int
   {
      /// <summary>
      /// AcquisitionScreen
      /// </summary>
   	AcquisitionScreen = 0,

      /// <summary>
      /// OptionsScreen
      /// </summary>
   	OptionsScreen = 1,

      /// <summary>
      /// HelpScreen
      /// </summary>
   	HelpScreen = 2,

      /// <summary>
      /// ServiceScreen
      /// </summary>
   	ServiceScreen = 3,

      /// <summary>
      /// PasswordScreen
      /// </summary>
   	PasswordScreen = 4,

      /// <summary>
      /// ProfilePropertiesScreen
      /// </summary>
   	ProfilePropertiesScreen = 5,

      /// <summary>
      /// DisplaySensorInfoScreen
      /// </summary>
   	DisplaySensorInfoScreen = 6,

      /// <summary>
      /// kVmAPropertiesScreen
      /// </summary>
   	kVmAPropertiesScreen = 7,

      /// <summary>
      /// LogScreen
      /// </summary>
   	LogScreen = 8,

      /// <summary>
      /// Preview
      /// </summary>
   	Preview = 9,

      /// <summary>
      /// MessageCenter
      /// </summary>
   	MessageCenter = 10,

      /// <summary>
      /// WizardScreen
      /// </summary>
   	WizardScreen = 11
   }
   /// <summary>
   /// Specifies the Wizard Service Commands
   /// 
   /// Service Wizard handles (mostly) Panel events and will send this event in the Args when the Panel  will do a command vice activation like a Next user input
   /// </summary>
   public enum ServiceCommand : int
   {
      /// <summary>
      /// None
      /// </summary>
   	None = 0,

      /// <summary>
      /// LoadProcedure <!-- Changed to ServiceProcedure -->
      /// </summary>
   	LoadProcedure = 1,

      /// <summary>
      /// FinishProcedure <!-- Time to finsh the procedure\wizard -->
      /// </summary>
   	FinishProcedure = 2,

      /// <summary>
      /// SwitchProcedure - e.g. ServiceProcedureReady -vs- ServiceProcedureWait
      /// </summary>
   	SwitchProcedure = 3,

      /// <summary>
      /// SignalToStm <!-- We need to communicate the UI's state  key up or key down - 
      /// note the the proper procedure is set first inasmuch as the UserAction is sent using the <class>StmServiceMessageArgs</class> 
      /// StmProcedure property as the Current procedure -->
      /// </summary>
   	SignalToStm = 4,

      /// <summary>
      /// UpdateVoltage
      /// </summary>
   	UpdateVoltage = 5,

      /// <summary>
      /// UpdateCurrent
      /// </summary>
   	UpdateCurrent = 6,

      /// <summary>
      /// ShowSystemCenter <!-- Service Wizard now has a Close option - it requests Preview shows the SystemCenter -->
      /// </summary>
   	ShowSystemCenter = 7,

      /// <summary>
      /// ShowMessage - when an error occurs, we want to show the Error in the message center (and log it)
      /// </summary>
   	ShowMessage = 8,

      /// <summary>
      /// StmResponse - an answer from the state machine passed on to the page
      /// </summary>
   	StmResponse = 9,

      /// <summary>
      /// StartProcedure - the page's procedure has started
      /// </summary>
   	StartProcedure = 10
   }
   /// <summary>
   /// Specifies the real-time mode that we are in
   /// </summary>
   public enum ServiceProcedure : int
   {
      /// <summary>
      /// None
      /// </summary>
   	None = 0,

      /// <summary>
      /// AllLasersCheck
      /// </summary>
   	AllLasersCheck = 1,

      /// <summary>
      /// SensorCalibration
      /// </summary>
   	SensorCalibration = 2,

      /// <summary>
      /// SensorAlignment
      /// </summary>
   	SensorAlignment = 3,

      /// <summary>
      /// TestTouch
      /// </summary>
   	TestTouch = 4,

      /// <summary>
      /// PatientTablePeripherals
      /// </summary>
   	PatientTablePeripherals = 5,

      /// <summary>
      /// OverheadArm
      /// </summary>
   	OverheadArm = 6,

      /// <summary>
      /// Collimator
      /// </summary>
   	Collimator = 7,

      /// <summary>
      /// CollimatorCalibration
      /// </summary>
   	CollimatorCalibration = 8,

      /// <summary>
      /// Network
      /// </summary>
   	Network = 9,

      /// <summary>
      /// LifeTest
      /// </summary>
   	LifeTest = 10,

      /// <summary>
      /// Wands
      /// </summary>
   	Wands = 11,

      /// <summary>
      /// Column
      /// </summary>
   	Column = 12,

      /// <summary>
      /// PatientEntry
      /// </summary>
   	PatientEntry = 13,

      /// <summary>
      /// ReturnToShipping
      /// </summary>
   	ReturnToShipping = 14,

      /// <summary>
      /// GetDeviceData
      /// </summary>
   	GetDeviceData = 15,

      /// <summary>
      /// Test the Exposure Key
      /// </summary>
   	ExposureKey = 16,

      /// <summary>
      /// EngineeringTest
      /// </summary>
   	EngineeringTest = 17,

      /// <summary>
      /// XRayPreheatCalibration
      /// </summary>
   	XRayPreheatCalibration = 18,

      /// <summary>
      /// XRaykVAdjustment
      /// </summary>
   	XRaykVAdjustment = 19
   }
}
