using System;
using System.Windows.Forms;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// Status Display User Control Class.  Displays icons corresponding with module status.
    /// </summary>
    public partial class StatusDisplay : UserControl
    {
        /// <summary>
        /// All states start Online. Setting a State property only stores the value; icons change
        /// only through TurnOn and TurnOff.
        /// </summary>
        private State controlModuleState = State.Online;
        private State extControlModuleState = State.Online;
        private State rtcState = State.Online;
        private State sensorState = State.Online;
        private State workstationState = State.Online;
        /// <summary>
        /// False until set, and the constructor applies neither mode to the icons.
        /// </summary>
        private bool emulatorMode; 

        /// <summary>
        /// Constructor
        /// </summary>
        public StatusDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Turns on the Status Type's icon
        /// </summary>
        /// <param name="type">Status Type</param>
        public void TurnOn(StatusType type)
        {
            StatusChange(type, true);
        }

        /// <summary>
        /// Turns off the Status Type's icon
        /// </summary>
        /// <param name="type">Status Type</param>
        public void TurnOff(StatusType type)
        {
            StatusChange(type, false);
        }

        /// <summary>
        /// Changes a status icon to be on or off
        /// </summary>
        /// <param name="type">Status Type</param>
        /// <param name="On">True to turn on, false to turn off</param>
        private void StatusChange(StatusType type, bool On)
        {
            // Each module has an online and an offline picture at the same spot, and every case
            // leaves exactly one of them visible. ExtControlModule matches no case, so it changes
            // nothing.
            switch (type)
            {
                case StatusType.ControlModule:
                    if (On)
                    {
                        pbControlModule.Visible = true;
                        pbControlModuleOffline.Visible = false;
                        // Only the ControlModule and RealTimeController cases record a State; the
                        // Sensor and Workstation cases change icons only.
                        ControlModuleState = State.Online;
                    }
                    else
                    {
                        pbControlModule.Visible = false;
                        pbControlModuleOffline.Visible = true;
                        ControlModuleState = State.Offline;
                    }
                    break;
                case StatusType.RealTimeController:
                    if (On)
                    {
                        pbRTC.Visible = true;
                        pbRTCOffline.Visible = false;
                        RTCState = State.Online;
                    }
                    else
                    {
                        pbRTC.Visible = false;
                        pbRTCOffline.Visible = true;
                        RTCState = State.Offline;
                    }
                    break;
                case StatusType.Sensor:
                    if (On)
                    {
                        pbSensor.Visible = true;
                        pbSensorOffline.Visible = false;
                    }
                    else
                    {
                        pbSensor.Visible = false;
                        pbSensorOffline.Visible = true;
                    }
                    break;
                case StatusType.Workstation:
                    if (On)
                    {
                        pbWorkstation.Visible = true;
                        pbWorkstationOffline.Visible = false;
                    }
                    else
                    {
                        pbWorkstation.Visible = false;
                        pbWorkstationOffline.Visible = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Whether this module is running in Emulator Mode
        /// </summary>
        public bool EmulatorMode
        {
            get { return emulatorMode; }
            set
            {
                // The control module and workstation icons share the slot at x = 91, so each
                // branch shows one and hides the other. Their offline icons are left as they are.
                try
                {
                    if (value)
                    {
                        pbControlModule.Visible = true;
                        pbWorkstation.Visible = false;
                    }
                    else
                    {
                        pbWorkstation.Visible = true;
                        pbControlModule.Visible = false;
                    }
                }
                catch (Exception e)
                {
                    ModuleLog.ReportError("EmulatorMode:", e);
                }

                // Stored even when the icon change threw and was logged, so the getter always
                // returns the last value set.
                this.emulatorMode = value; 
            }
        }


        /// <summary>
        /// Gets or sets the Control Module State
        /// </summary>
        public State ControlModuleState
        {
            get { return controlModuleState; }
            set { controlModuleState = value; }
        }

        /// <summary>
        /// Gets or sets the external Control Module State.
        /// </summary>
        public State ExtControlModuleState
        {
            get { return extControlModuleState; }
            set { extControlModuleState = value; }
        }

        /// <summary>
        /// Gets or sets the RTC State
        /// </summary>
        public State RTCState
        {
            get { return rtcState; }
            set { rtcState = value; }
        }

        /// <summary>
        /// Gets or sets the Sensor State
        /// </summary>
        public State SensorState
        {
            get { return sensorState; }
            set { sensorState = value; }
        }

        /// <summary>
        /// Gets or sets the Workstation State
        /// </summary>
        public State WorkstationState
        {
            get { return workstationState; }
            set { workstationState = value; }
        }

        /// <summary>
        /// Modules whose status can be displayed.
        /// </summary>
        public enum StatusType
        {
            ControlModule,
            ExtControlModule,
            Sensor,
            RealTimeController,
            Workstation
        }

        /// <summary>
        /// On/Off state
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Offline is 0, so default(State) is Offline.
            /// </summary>
            Offline,
            Online
        }


    }
}
