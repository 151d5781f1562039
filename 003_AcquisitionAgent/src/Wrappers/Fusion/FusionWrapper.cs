using System;
using System.Windows.Forms;

namespace Acquisition_Agent.Wrappers.Fusion
{
    /// <summary>
    /// Wrapper around the FusionLib DLL that receives the sensor events on its own window.
    /// </summary>
    public class FusionWrapper : NativeWindow
    {
        #region Member Variables
        /// <summary>
        /// One shared lock guards every backing field below. Each property reads or writes a single
        /// field, so reading several properties one after another does not give a consistent
        /// snapshot.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Equal to the Windows WM_USER value. It is passed to fuse_Initialize as the message id,
        /// and WndProc matches incoming messages against it. Both places must use the same value.
        /// </summary>
        private const int WmUser = 1024;

        private int _sensorCount;
        private FusionLib.FuseSensor[] _fusionSensors;
        private FusionLib.FuseSensorInfo _fusionSensorInfo;
        private uint _width;
        private uint _height;
        /// <summary>
        /// Holds one byte per pixel, Width * Height in total, and is set only after a successful
        /// fuse_GetImage8.
        /// </summary>
        private byte[] _image;

        /// <summary>
        /// X-ray ready event flag - Set by the DEXIS driver when x-ray ready event occurs
        /// </summary>
        private bool _xrayReady;
        // X-ray detected event flag - Set by the DEXIS driver when x-ray detected event occurs
        private bool _xrayDetected;
        // Image rady event flag - Set by the DEXIS driver when Image ready event occurs
        private bool _imageReady;
        // Hardware error event flag - Set by the DEXIS driver when Hardware error event occurs
        private bool _hardwareError;
        #endregion

        #region Public Properties
        /// <summary>
        /// Each property below has a private setter, so only this class changes the state. Outside
        /// readers see it through the lock.
        /// </summary>
        public int SensorCount
        {
            get
            {
                lock (_locker) { return _sensorCount; }
            }
            private set
            {
                lock (_locker) { _sensorCount = value; }
            }
        }

        public FusionLib.FuseSensor[] FusionSensors
        {
            get
            {
                lock (_locker) { return _fusionSensors; }
            }
            private set
            {
                lock (_locker) { _fusionSensors = value; }
            }
        }

        public FusionLib.FuseSensorInfo FusionSensorInfo
        {
            get
            {
                lock (_locker) { return _fusionSensorInfo; }
            }
            private set
            {
                lock (_locker) { _fusionSensorInfo = value; }
            }
        }

        public uint Width
        {
            get
            {
                lock (_locker) { return _width; }
            }
            private set
            {
                lock (_locker) { _width = value; }
            }
        }

        public uint Height
        {
            get
            {
                lock (_locker) { return _height; }
            }
            private set
            {
                lock (_locker) { _height = value; }
            }
        }

        public byte[] Image
        {
            get
            {
                lock (_locker) { return _image; }
            }
            private set
            {
                lock (_locker) { _image = value; }
            }
        }

        public bool XrayReady
        {
            get
            {
                lock (_locker) { return _xrayReady; }
            }
            private set
            {
                lock (_locker) { _xrayReady = value; }
            }
        }

        public bool XrayDetected
        {
            get
            {
                lock (_locker) { return _xrayDetected; }
            }
            private set
            {
                lock (_locker) { _xrayDetected = value; }
            }
        }

        public bool ImageReady
        {
            get
            {
                lock (_locker) { return _imageReady; }
            }
            private set
            {
                lock (_locker) { _imageReady = value; }
            }
        }

        public bool HardwareError
        {
            get
            {
                lock (_locker) { return _hardwareError; }
            }
            private set
            {
                lock (_locker) { _hardwareError = value; }
            }
        }
        #endregion

        #region Constructor

        public FusionWrapper()
        {
           
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Initialize the fusion wrapper class.
        /// </summary>
        /// <returns>Return non zero for error.</returns>
        public int Initialize()
        {
            // Every public method re-enters itself on the main form's thread. The native calls and
            // the event window then always run on the thread that pumps this window's messages.
            if (Program.MainForm.InvokeRequired)
            {
                return (int)Program.MainForm.Invoke(new Func<int>(Initialize));
            }

            // The window has to exist before fuse_Initialize, because its handle is the target the
            // library posts events to. It is created only once, so calling Initialize again reuses
            // the same window.
            if (Handle == IntPtr.Zero)
                CreateHandle(new CreateParams
                {
                    Caption = "Fusion Wrapper"
                });

            // Clear event flags
            XrayReady = false;
            // The event flags are reset only here, so events from an earlier session are cleared
            // before the library is started again.
            XrayDetected = false;
            ImageReady = false;
            HardwareError = false;

            // The return value is the library's error code, and zero means success. If this fails,
            // the library will not process any later call.
            return FusionLib.fuse_Initialize(AgentSettings.DexisCorrectionFilePath, Handle, WmUser, "ALLSensors", "FUSION_LICENSE_KEY");
        }

        public int Enumerate()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (int)Program.MainForm.Invoke(new Func<int>(Enumerate));
            }

            //Clear the count and sensor list
            SensorCount = 0;
            // If either enumeration call fails, SensorCount stays 0 and FusionSensors stays null.
            FusionSensors = null;

            //Get the number of attached sensors
            var count = 0;
            // The first call passes a null array, so the library only reports how many sensors are
            // attached.
            var ret = FusionLib.fuse_EnumerateSensors(null, ref count);
            if (ret != FusionLib.FuseErrorSuccess) return ret;

            //Allocate a sensor array of the correct size
            var sensors = new FusionLib.FuseSensor[count];

            //Enumerate the attached sensors and store the list
            ret = FusionLib.fuse_EnumerateSensors(sensors, ref count);
            // The second call fills the array sized by the first call and writes the actual count
            // back. With zero sensors the array is empty.
            if (ret != FusionLib.FuseErrorSuccess) return ret;

            SensorCount = count;
            FusionSensors = sensors;

            return ret;
        }

        /// <summary>
        /// Requires a successful Enumerate with at least one sensor, because only index 0 is used.
        /// If FusionSensors is null or empty, the index access throws.
        /// </summary>
        public int GetSensorInfo()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (int)Program.MainForm.Invoke(new Func<int>(GetSensorInfo));
            }

            //Clear local variable
            FusionSensorInfo = new FusionLib.FuseSensorInfo();

            //Get the Sensor info for the first sensor only
            var si = new FusionLib.FuseSensorInfo();
            // The info is stored only on success. On failure the property keeps the default,
            // all-empty structure set above.
            var ret = FusionLib.fuse_GetSensorInfo(FusionSensors[0].SensorId, ref si);
            if (ret == FusionLib.FuseErrorSuccess)
                FusionSensorInfo = si;
            return ret;
        }

        /// <summary>
        /// Arming is asynchronous. Its completion shows up later as FuseXrayReady in WndProc, not
        /// in this return value.
        /// </summary>
        public int Arm()
        {
            if (Program.MainForm.InvokeRequired)
            {
                // The binning value 1 matches FuseBinning2X2 and 0 matches FuseBinning1X1.
                return (int)Program.MainForm.Invoke(new Func<int>(Arm));
            }

            //arm the sensor, bin and ImageType  = 4 is standard corrections applied in the sensor DLL
            return FusionLib.fuse_ArmSensor(FusionSensors[0].SensorId, AgentSettings.DexisUseBinnedCapture ? 1 : 0, 4);
        }

        public int Disarm()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (int)Program.MainForm.Invoke(new Func<int>(Disarm));
            }

            // Disarming is asynchronous as well, and only sensor index 0 is addressed.
            return FusionLib.fuse_DisarmSensor(FusionSensors[0].SensorId);
        }

        /// <summary>
        /// Call this after ImageReady is set. GetImage sizes its buffer from the Width and Height
        /// stored here.
        /// </summary>
        public int GetImageSize()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (int)Program.MainForm.Invoke(new Func<int>(GetImageSize));
            }

            //Clear the local variables
            Width = 0;
            Height = 0;

            uint width = 0;
            uint height = 0;

            var ret = FusionLib.fuse_GetImageSize(FusionSensors[0].SensorId, ref width, ref height);
            // On failure Width and Height stay 0. A following GetImage would then allocate an
            // empty buffer.
            if (ret != FusionLib.FuseErrorSuccess) return ret;
            Width = width;
            Height = height;
            return ret;
        }

        /// <summary>
        /// The library does not check the buffer size, so Width and Height must come from
        /// GetImageSize for the same image. For example, 1000 x 1500 gives a 1,500,000-byte buffer.
        /// </summary>
        public int GetImage()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (int)Program.MainForm.Invoke(new Func<int>(GetImage));
            }

            //Clear local variables
            Image = null;

            // The histogram array length follows the library's stated 265 elements.
            var histo = new uint[265];
            var image = new byte[Width*Height];

            // 0.85 is the gamma given in the library's parameter notes for this detector type.
            // Valid gamma values range from 0.001 to 1.0.
            var ret = FusionLib.fuse_GetImage8(FusionSensors[0].SensorId, image, Width, Height, 0.85, histo);
            // Image is published only on success, so readers never see a partly filled buffer.
            if (ret == FusionLib.FuseErrorSuccess)
                Image = image;

            return ret;
        }

        public void Free()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action(Free));
                return;
            }



            // Destroying the window stops event delivery. Initialize creates a new window if it is
            // called again.
            // Mono's X11 driver destroys only the windows of controls; there the window is released
            // from this wrapper instead and closes with the process.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                DestroyHandle();
            else
                ReleaseHandle();
        }

        #endregion

        #region Dispatch Routines
        /// <summary>
        /// Windows message dispatching function. Used to handle the sensor events.
        /// </summary>
        /// <param name="m">The message.</param>
        protected override void WndProc(ref Message m)
        {
            //Check to see if this is the user define message
            if ((m.Msg == WmUser) && (m.WParam != IntPtr.Zero))
            {
                //Dispatch the event message as appropriate
                switch (m.WParam.ToInt32())
                {
                    // These flags are set here and never cleared except by Initialize. After the
                    // first capture, callers cannot use them to detect a second event.
                    case FusionLib.FuseXrayReady:
                        XrayReady = true;

                        break;
                    // Received and deliberately ignored, so no state changes when the sensor
                    // disarms.
                    case FusionLib.FuseXrayDisarmed:
                        break;
                    case FusionLib.FuseXrayDetected:
                        XrayDetected = true;
                        break;
                    case FusionLib.FuseImageReady:
                        ImageReady = true;
                        break;
                    case FusionLib.FuseHardwareError:
                        HardwareError = true;
                        break;
                }
            }
            // The base handler always runs, including for the sensor message, so default window
            // processing is kept for every message.
            base.WndProc(ref m);
        }
        #endregion
    }
}
