/*
 * P/Invoke bindings to the native AgentNative library, with entry points for device count, arming,
 * state queries, sensor serial, pixel spacing, image size and image download, plus a small managed
 * layer for setup and error checks. InitializeAgentNative wraps the native Initialize and records
 * success in _initialized. A ProcessExit handler calls Free at shutdown only when that flag is
 * set. Native calls return int status codes where 0 means success, and CheckReturn turns any other
 * code into an exception that carries GetLastApiError.
 */
using System.Runtime.InteropServices;
using System.Text;
using System;

namespace Acquisition_Agent.Wrappers.AgentNative
{
    public static class AgentNativeWrapper
    {
        /// <summary>
        /// Set only after the native Initialize returns 0. It makes repeat InitializeAgentNative
        /// calls return 0 without calling native code again, and it gates Free at process exit.
        /// </summary>
        private static bool _initialized = false;

        /// <summary>
        /// Named meanings for the int status codes: 0 is success and the rest are negative.
        /// CheckReturn works on the raw int and treats any nonzero value as failure.
        /// </summary>
        public enum Error
        {
            SUCCESS = 0,
            FAIL = -1,
            ERR_LOADAPI = -2,
            ERR_GETPROCAPI = -3,
            ERR_INITIALIZE = -4,
            ERR_LOADDRIVER = -5,
            ERR_GETPROCDRIVER = -6,
            ERR_NOTREADY_DOWNLOAD = -7,
            ERR_NOSENSORS = -8,
            ERR_MULTIPLESENSORS = -9,
            ERR_ARM = -10
        }

        /// <summary>
        /// Passed by value as an int, so UnBinned arrives as 0 and Binned as 1 on the native side.
        /// </summary>
        public enum BinningMode
        {
            UnBinned,
            Binned
        };

        [DllImport("AgentNative", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLastApiError();

        /// <summary>
        /// Strings are marshalled as ANSI, and the bool as a single byte rather than the default
        /// four-byte Win32 BOOL.
        /// </summary>
        [DllImport("AgentNative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern int Initialize(string libraryDir, string correctionDir, [MarshalAs(UnmanagedType.I1)] bool enableLogging, string logPath);

        [DllImport("AgentNative", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Free();

        [DllImport("AgentNative", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDeviceCount(ref int count);
        [DllImport("AgentNative", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Arm();
        [DllImport("AgentNative", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Disarm();
        /// <summary>
        /// The I1 return marshalling reads a one-byte native bool; without it the marshaller would
        /// read four bytes.
        /// </summary>
        [DllImport("AgentNative", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsArmed();
        [DllImport("AgentNative", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsTriggered();
        [DllImport("AgentNative", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsImageReady();
        /// <summary>
        /// The caller allocates serial with enough capacity and passes that capacity as size; the
        /// native side writes an ANSI string into it.
        /// </summary>
        [DllImport("AgentNative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int GetSensorSerial(StringBuilder serial, int size);
        [DllImport("AgentNative", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetPixelSpacing(ref int pixelSpacing);
        /// <summary>
        /// Width and height are filled in for the chosen binning mode; GetImage takes the same
        /// three values alongside its buffer.
        /// </summary>
        [DllImport("AgentNative", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetImageSize(ref int width, ref int height, BinningMode binningMode);
        /// <summary>
        /// image points to memory the caller owns, and nothing here passes a length besides width
        /// and height, so the buffer must be large enough for them.
        /// </summary>
        [DllImport("AgentNative", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetImage(IntPtr image, int width, int height, BinningMode binningMode);

        public static int InitializeAgentNative(string libraryDir, string correctionDir, bool enableLogging, string logPath)
        {
            if (_initialized)
            {
                return 0;
            }

            // The handler is hooked before the native call; at exit it frees only if _initialized
            // ended up true.
            AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;

            int result = Initialize(libraryDir, correctionDir, enableLogging, logPath);

            if (result == 0)
            {
                _initialized = true;
            }
            
            return result;
        }

        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            AppDomain.CurrentDomain.ProcessExit -= CurrentDomain_ProcessExit;

            if (_initialized)
            {
                Free();
            }
        }

        /// <summary>
        /// Logs every call and its code at debug level. On 0 it returns; otherwise it reads
        /// GetLastApiError immediately and throws, e.g. code -8 with last error 3 gives
        /// "GetDeviceCount returned an error. Code: -8 LastError: 3.".
        /// </summary>
        public static void CheckReturn(string functionCall, int returnCode)
        {
            Program.Logger.LogDebug($"Function: {functionCall} returned: {returnCode}");
            if (returnCode == 0)
                return;

            int error = GetLastApiError();
            throw new Exception($"{functionCall} returned an error. Code: {returnCode} LastError: {error}.");
        }
    }
}
