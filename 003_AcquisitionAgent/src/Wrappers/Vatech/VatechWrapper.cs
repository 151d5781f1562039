/*
 * Drives an imaging sensor through the native EzSensor DLLs and turns one captured frame into an
 * 8-bit grayscale ImageSharp image. State lives in static fields. InitializeSensor allocates the
 * raw frame buffer and opens the acquisition record, and IsTriggered polls that record.
 * GetCorrectionImage calibrates the same frame buffer and fills a newly allocated image buffer,
 * and CloseSensor frees or closes all four pointers. Every public method except CheckFiles
 * re-invokes itself on the main form's thread when called from elsewhere, so the native calls and
 * shared pointers are used from that one thread.
 */
using ImageUtility;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IniParser;
using System.IO;

namespace Acquisition_Agent.Wrappers.Vatech
{
    public static class VatechWrapper
    {
        /// <summary>
        /// Raw frame of 16-bit samples, allocated in InitializeSensor and handed to both
        /// VDACQ_Connect and VDC_Process.
        /// </summary>
        private static IntPtr _frameBufferPtr = IntPtr.Zero;
        /// <summary>
        /// Calibrated, cut-down image of 16-bit samples, allocated in GetCorrectionImage once the
        /// image size is known.
        /// </summary>
        private static IntPtr _imageBufferPtr = IntPtr.Zero;
        /// <summary>
        /// Record returned by VDACQ_Connect; the code re-reads it as tVDACQ_CallBackRec to get the
        /// serial text and the capture progress.
        /// </summary>
        private static IntPtr _acqRecordPtr = IntPtr.Zero;
        /// <summary>
        /// Record from the latest VDC_Process call, polled for calibration progress.
        /// </summary>
        private static IntPtr _calRecordPtr = IntPtr.Zero;
        /// <summary>
        /// Assigned only when the connect message contains a serial; otherwise it keeps its earlier
        /// value, which starts as null.
        /// </summary>
        public static string SerialNumber { get; private set; }

        /// <summary>
        /// Throws on the first missing file and names its full path, so the order of the checks
        /// decides which file is reported.
        /// </summary>
        public static void CheckFiles()
        {
            var iniFilePath = Path.Combine(Application.StartupPath, "EzSensor.ini");
            var ezSensorDLLPath = Path.Combine(Application.StartupPath, "EzSensor.dll");
            var ezSensorEnuMDLLPath = Path.Combine(Application.StartupPath, "EzSensorEnuM.dll");

            if (!File.Exists(iniFilePath))
            {
                throw new Exception(iniFilePath + " file is missing.");
            }

            if (!File.Exists(ezSensorDLLPath))
            {
                throw new Exception(ezSensorDLLPath + " file is missing.");
            }

            if (!File.Exists(ezSensorEnuMDLLPath))
            {
                throw new Exception(ezSensorEnuMDLLPath + " file is missing.");
            }

        }

        /// <summary>
        /// Each import binds to its DLL export on first call, not at load, so CheckFiles can run
        /// before any of them is used.
        /// </summary>
        [DllImport("EzSensorEnuM.dll", EntryPoint = "VDEIOrM_EnumConnected", CallingConvention = CallingConvention.StdCall)]
        private static extern int VDEIOrM_EnumConnected(int maxEnu, IntPtr deviceDescription);

        [DllImport("EzSensor.dll", EntryPoint = "VDACQ_GetFrameDim", CallingConvention = CallingConvention.StdCall)]
        private static extern void VDACQ_GetFrameDim(out int width, out int height);

        [DllImport("EzSensor.dll", EntryPoint = "VDACQ_Connect", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr VDACQ_Connect(int flags, [MarshalAs(UnmanagedType.FunctionPtr)] Callback callback, IntPtr userParams, IntPtr frameBuffer, int mode);

        [DllImport("EzSensor.dll", EntryPoint = "VDACQ_StartFrame", CallingConvention = CallingConvention.StdCall)]
        private static extern bool VDACQ_StartFrame(IntPtr record);

        [DllImport("EzSensor.dll", EntryPoint = "VDACQ_Close", CallingConvention = CallingConvention.StdCall)]
        private static extern bool VDACQ_Close(IntPtr record);

        [DllImport("EzSensor.dll", EntryPoint = "VDC_GetImageDim", CallingConvention = CallingConvention.StdCall)]
        private static extern bool VDC_GetImageDim(out int width, out int height);

        [DllImport("EzSensor.dll", EntryPoint = "VDC_Process", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr VDC_Process(int flag, [MarshalAs(UnmanagedType.FunctionPtr)]Callback callback, IntPtr userParams, IntPtr frameBuffer);

        [DllImport("EzSensor.dll", EntryPoint = "VDC_CutImage", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr VDC_CutImage(IntPtr frameBuffer, IntPtr imageBuffer);

        [DllImport("EzSensor.dll", EntryPoint = "VDC_Close", CallingConvention = CallingConvention.StdCall)]
        private static extern bool VDC_Close(IntPtr record);

        /// <summary>
        /// Progress callback type handed to the SDK; the code passes empty lambdas and reads
        /// progress by polling the records instead.
        /// </summary>
        private delegate void Callback(IntPtr ptr);

        /// <summary>
        /// Explicit layout puts both fields at offset 0, so the same four bytes read as either a
        /// row count or a frame count.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Explicit)]
        private struct CaptureData
        {
            [System.Runtime.InteropServices.FieldOffset(0)]
            public int rCaptureRows;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public int rCaptureFrames;
        };

        /// <summary>
        /// Field order and sizes must follow the native record exactly, because PtrToStructure
        /// copies by offset; the fixed 256-character message, for instance, decides where every
        /// later field lands.
        /// </summary>
        private struct tVDACQ_CallBackRec
        {
            public int rFlags;
            public int rType;			// for Callback
            public int rEvent;			// Event Type
            public int rSocket;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string rMsg;
            public int rFrameWidth, rFrameHeight;
            public IntPtr rFrameBuffer;			
            public CaptureData rCapture;
            public int rCapturePercent;
            public IntPtr rUserCallBackProc;	//UserParams Callback Function
            public IntPtr rUserParam;			//UserParams Parameter
            public int rAborted;        //0: Running, 1:Aborted while acquiring(except accquire updating), 2:Aborted in updating Process, 3: Aborted for Reset Counter
            public IntPtr rPacketData;
            public int rFGControl;//for FG Integration Control
        }
        
        /// <summary>
        /// Copied the same way from the pointer VDC_Process returns; of its fields, only
        /// rCalibPercent is read here.
        /// </summary>
        private struct tVDC_CallBackRec
        {
            public int rFlags;
            public int rType;		            //calibration flag
            public int rEvent;		            // Event Type
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string rMsg;		            // MIN:1 MAX:255
            public int rFrameWidth;	            // Croped
            public int rFrameHeight;            // Croped
            public int rStoredWidth;	        //read only
            public int rStoredHeight;	        //read only
            public int rCalibPercent;
            public IntPtr rFrameBuffer;	        // pointer for input data
            public IntPtr rImageBuffer;	        // pointer for result image data
            public IntPtr rUserCallBackProc;	//UserParams Callback Function
            public IntPtr rUserParam;			//UserParams Parameter
            public int rAborted;        //0:Running, 1:Aborted while Calibing, 2:Aborted while Updating, 3:Aborted while Old Flag Canceling	
        }

        /// <summary>
        /// One device entry; GetDeviceCount sizes its buffer as two of these but never reads the
        /// entries.
        /// </summary>
        private struct tVDEnu_IOrM
        {
            public int rPID;
            public int rStatus;
            public int rModelTag;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public int[] rReservInt;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string rSerialId;         //* serial		
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string rModelTit;         //* Model	
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 192)]
            public string rIniName;         //* Sensor Infomation (ini file with path)	
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 192)]
            public string rDLLName;         //* raw-corrention PM (revised dll file with path)	
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 192)]
            public string rCalDir;         //* calibration file path	
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string rReservStr;
        }

        /// <summary>
        /// The SDK gets room for two entries and a limit of two; the buffer is freed in finally
        /// whether or not the native call throws.
        /// </summary>
        public static int GetDeviceCount()
        {
            if (Program.MainForm.InvokeRequired)
            {
                // Re-enters on the UI thread and returns that call's result; each of the other
                // public methods below uses the same guard.
                return (int)Program.MainForm.Invoke(new Func<int>(GetDeviceCount));
            }
            
            var count = 0;
            IntPtr deviceDesc = IntPtr.Zero;
            try
            {
                deviceDesc = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(tVDEnu_IOrM)) * 2);
                count = VDEIOrM_EnumConnected(2, deviceDesc);
            }
            finally
            {
                if (deviceDesc != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(deviceDesc);
                }
            }

            return count;
        }

        public static void InitializeSensor()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action(InitializeSensor));
                return;
            }
                
            // The frame size comes from the SDK before connecting. The buffer holds one 16-bit
            // value per pixel, so 1000 × 1500 pixels need 3,000,000 bytes.
            VDACQ_GetFrameDim(out int width, out int height);

            _frameBufferPtr = Marshal.AllocHGlobal(width * height * Marshal.SizeOf(typeof(short)));

            // Progress is read by polling the record, so the callback does nothing.
            Callback callbackMethod = (ptr) => {  };
            _acqRecordPtr = VDACQ_Connect(1, callbackMethod, IntPtr.Zero, _frameBufferPtr, 1);

            if (_acqRecordPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to connect to sensor.");
            }
                
            // The record is copied out so that its message text can be inspected.
            var acquisitionRecord = (tVDACQ_CallBackRec)Marshal.PtrToStructure(_acqRecordPtr, typeof(tVDACQ_CallBackRec));
                
            if (acquisitionRecord.rMsg.Contains("SerialID"))
            {
                // Takes the text after "SerialID ", so a message ending in "SerialID X1234" yields
                // "X1234".
                SerialNumber = acquisitionRecord.rMsg.Split(new[] { "SerialID " }, StringSplitOptions.None)[1];
            }

            // The frame is started on the connected record, which IsTriggered later reads.
            if (!VDACQ_StartFrame(_acqRecordPtr))
            {
                throw new Exception("Failed to start the frame.");
            }
        }

        /// <summary>
        /// Requires a successful InitializeSensor, because the record is read straight from
        /// _acqRecordPtr; only a capture percent of exactly 255 returns true.
        /// </summary>
        public static bool IsTriggered()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (bool)Program.MainForm.Invoke(new Func<bool>(IsTriggered));
            }
            var acqRecord = (tVDACQ_CallBackRec)Marshal.PtrToStructure(_acqRecordPtr, typeof(tVDACQ_CallBackRec));

            return acqRecord.rCapturePercent == 255;
        }

        public static Image GetCorrectionImage()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (Image)Program.MainForm.Invoke(new Func<Image>(GetCorrectionImage));
            }
                
            // Do the calibration process
            int[] calFlags = new [] { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20 };

            foreach (var t in calFlags)
            {
                Callback callbackMethod = (ptr) => { };
                // _calRecordPtr is overwritten for each flag, so after the loop it holds the
                // record from the last step.
                _calRecordPtr = VDC_Process(t, callbackMethod, IntPtr.Zero,
                    _frameBufferPtr);

                var startTime = DateTime.Now;
                bool done = false;
                // Polls every 100 ms for about one second, and a calibration percent of 255 ends
                // the wait for this flag. If flag 0x04 never reaches it, the method throws
                // "Calibration timed out. Flag:4".
                while (DateTime.Now - startTime < TimeSpan.FromMilliseconds(1000))
                {
                    Thread.Sleep(100);
                    var callbackRecord = (tVDC_CallBackRec)Marshal.PtrToStructure(_calRecordPtr, typeof(tVDC_CallBackRec));
                    
                    if (callbackRecord.rCalibPercent == 255)
                    {
                        done = true;
                        break;
                    }
                }
                if (!done)
                {
                    throw new Exception($"Calibration timed out. Flag:{t}");
                }
            }

            // The image size is fetched separately from the frame size, and the image buffer again
            // holds 16 bits per pixel.
            VDC_GetImageDim(out int width, out int height);

            _imageBufferPtr = Marshal.AllocHGlobal(width * height * Marshal.SizeOf(typeof(short)));

            VDC_CutImage(_frameBufferPtr, _imageBufferPtr);

            // The mask is disposed right after AutoExposure.Apply, which gets the image buffer by
            // pointer; the bytes read below come from that same buffer.
            using (var sensorMask = CreateSensorMask(width, height))
            {
                AutoExposure.Apply(_imageBufferPtr, sensorMask, width, height, true);
            }
                

            // Each 16-bit sample is reduced to its second byte, which is the high byte on
            // little-endian Windows, and then inverted. A sample of 0x3A10 is stored as 10 3A,
            // giving 0x3A = 58 and then 255 − 58 = 197.
            var imageDataBytes = new byte[width * height * 2];
            Marshal.Copy(_imageBufferPtr, imageDataBytes, 0, imageDataBytes.Length);
            var grayscaleBytes = new byte[width * height];
            for (var i = 0; i < grayscaleBytes.Length; i++)
            {
                grayscaleBytes[i] = imageDataBytes[(i * 2) + 1];
                grayscaleBytes[i] = (byte)(255 - grayscaleBytes[i]);
            }

            // Produces one L8 pixel per sample in row order, using the dimensions from
            // VDC_GetImageDim.
            return Image.LoadPixelData<L8>(grayscaleBytes, width, height);
        }

        /// <summary>
        /// Two corner triangles are white and the rest of the mask stays black. With the default
        /// cut-off of 140, rcCutOff is 121. The left triangle then spans (0, h−126), (126, h), (0,
        /// h) and the right one spans (w, h−121), (w−121, h), (w, h). The vertical flip moves both
        /// triangles to the top corners.
        /// </summary>
        private static Image<L8> CreateSensorMask(int width, int height)
        {
            var mask = new Image<L8>(width, height);

            var rcCutOff = GetRcCutOff() - 19;

            PointF[] bottomLeft = {
                new PointF(0 , height - rcCutOff - 5),
                new PointF(rcCutOff + 5, height),
                new PointF(0 , height)
            };
            
            PointF[] bottomRight = {
                new PointF(width, height - rcCutOff),
                new PointF(width - rcCutOff, height),
                new PointF(width , height)
            };

            mask.Mutate(x =>
            {
                x.FillPolygon(Color.White, bottomLeft);
                x.FillPolygon(Color.White, bottomRight);
            });

            mask.Mutate(x => x.Flip(FlipMode.Vertical));
            
            return mask;
        }

        /// <summary>
        /// Reads from the startup path, the same folder CheckFiles looks in.
        /// </summary>
        private static int GetRcCutOff()
        {
            // Returned when the file has no Settings section, no RCCutOff key, or no integer value
            // under that key.
            const int defaultValue = 140;
            var parser = new FileIniDataParser();

            // Lines the parser cannot read are skipped instead of failing the whole parse.
            parser.Parser.Configuration.SkipInvalidLines = true;

            var iniFilePath = Path.Combine(Application.StartupPath, "EzSensor.ini");
            // On .NET Framework, Encoding.Default is the system's ANSI code page.
            var iniData = parser.ReadFile(iniFilePath, Encoding.Default);
            
            if (iniData.Sections.ContainsSection("Settings") && 
                iniData.Sections["Settings"].ContainsKey("RCCutOff") && 
                int.TryParse(iniData.Sections["Settings"]["RCCutOff"], out int rcCutOff))
            {
                return rcCutOff;
            }

            return defaultValue;
        }

        /// <summary>
        /// Frees both buffers and closes both records, zeroing each pointer so that a repeated call
        /// skips it.
        /// </summary>
        public static void CloseSensor()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action(CloseSensor));
                return;
            }
            if (_frameBufferPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_frameBufferPtr);
                _frameBufferPtr = IntPtr.Zero;
            }
            if (_imageBufferPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_imageBufferPtr);
                _imageBufferPtr = IntPtr.Zero;
            }
            if (_acqRecordPtr != IntPtr.Zero)
            {
                VDACQ_Close(_acqRecordPtr);
                _acqRecordPtr = IntPtr.Zero;
            }
            if (_calRecordPtr != IntPtr.Zero)
            {
                VDC_Close(_calRecordPtr);
                _calRecordPtr = IntPtr.Zero;
            }
        }
    }
}
