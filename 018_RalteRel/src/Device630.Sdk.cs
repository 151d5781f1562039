/*
 * Declares the native SDK's records and entry points, and the part of Device630 that drives them.
 * The expected order is InitCallbacks once per process, then Create to allocate the native info
 * block, then SearchDevices to fill it and take the first id. OpenDevice then uses that id to get
 * the handle that every later call passes, until CloseDevice drops it. Each SDK result goes
 * through Check, which stores it so that GetLastError describes the latest call. WaitForImage
 * caches the image and contextual sizes that callers read before GetImageFile.
 */
using System;
using System.Runtime.InteropServices;

namespace RalteRel
{
    /// <summary>
    /// Device record filled by the vendor SDK's device search; the plug status of a callback
    /// record sits right after the same 260-byte id.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public unsafe struct XRay_DEVICE_INFO
    {
        /// <summary>
        /// The fixed buffer is stored inline, so the id occupies bytes 0..259 and ProductType
        /// starts at 260. That is the layout the SDK writes and the size that Create allocates.
        /// </summary>
        public fixed sbyte DeviceID[260];
        public int ProductType;
        public int ProductSpeed;
    }

    /// <summary>
    /// Notification record handed to the plug callback; PlugStatus is at byte offset 260.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public unsafe struct XRay_CALLBACK
    {
        public fixed sbyte DeviceID[260];
        public int PlugStatus;
    }

    /// <summary>
    /// Acquisition parameters as the SDK exchanges them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct XRay_PARAMETERS
    {
        /// <summary>
        /// The fields are marshalled by reference in this order, so reordering them changes which
        /// value the SDK reads for each parameter.
        /// </summary>
        public int Width, Height, IntegrationTime, IntegrationMode, BinningMode, TriggerMode,
            TriggerLevel, ChainOffsetSelection, ManualChainOffset, AutoRearm, Gain, XRayTimeout,
            ArmMode, PictureBuffer;
    }

    /// <summary>
    /// Sensor and controller description as the SDK exchanges it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct XRay_SENSOR_INFO
    {
        public int SensorType;
        public int SensorSpeed;
        /// <summary>
        /// ByValTStr marshals an inline 64-byte ANSI buffer, so a longer string is cut to fit along
        /// with its terminating null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string ControllerModel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string FirmwareNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string FirmwareRev;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string FirmwareSerialNum;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string CustomField1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string CustomField2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string UserInfo;
    }

    /// <summary>
    /// Module-level helpers of the mixed-mode wrapper: the instance counter and the native block
    /// allocation that Close releases.
    /// </summary>
    internal static class Module1
    {
        /// <summary>
        /// Incremented by each Create call and reset to 0 by nb.
        /// </summary>
        public static int kj;

        /// <summary>
        /// AllocHGlobal memory is neither zeroed nor collected by the garbage collector; it must be
        /// released with delete.
        /// </summary>
        public static unsafe void* @new(int size)
        {
            return (void*)Marshal.AllocHGlobal(size);
        }

        public static unsafe void delete(void* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        /// <summary>
        /// Ends the wrapper's use of the SDK once its last device is closed.
        /// </summary>
        public static void nb()
        {
            kj = 0;
        }
    }

    /// <summary>
    /// Calls into the vendor's native X-ray SDK (XRaySdk630).
    /// </summary>
    internal static unsafe class NativeMethods
    {
        const string Sdk = "XRaySdk630";
        /// <summary>
        /// The SDK keeps these delegates, so they have to stay reachable; the static fields and
        /// GCHandles in InitCallbacks do that.
        /// </summary>
        [DllImport(Sdk)] public static extern int XRay_RegisterCallbacks(Device630.myCALLBACKDelegate notification, Device630.myCALLBACKEventDelegate deviceEvent);
        [DllImport(Sdk)] public static extern int XRay_SearchDevices(XRay_DEVICE_INFO* info, int maxCount);
        [DllImport(Sdk)] public static extern int XRay_OpenDevice(sbyte* deviceId, void** handle);
        [DllImport(Sdk)] public static extern int XRay_CloseDevice(void* handle);
        [DllImport(Sdk)] public static extern int XRay_GetParameters(void* handle, ref XRay_PARAMETERS p);
        [DllImport(Sdk)] public static extern int XRay_SetParameters(void* handle, ref XRay_PARAMETERS p);
        [DllImport(Sdk)] public static extern int XRay_GetSensorInfo(void* handle, ref XRay_SENSOR_INFO s);
        [DllImport(Sdk)] public static extern int XRay_SetSensorInfo(void* handle, ref XRay_SENSOR_INFO s);
        [DllImport(Sdk)] public static extern int XRay_ArmDevice(void* handle, int mode);
        [DllImport(Sdk)] public static extern int XRay_DisarmDevice(void* handle);
        [DllImport(Sdk)] public static extern int XRay_WaitForImage(void* handle, int timeoutMs);
        [DllImport(Sdk)] public static extern int XRay_GetImageFileSize(void* handle, out int imageSize, out int contextualSize);
        [DllImport(Sdk)] public static extern int XRay_GetImageFile(void* handle, sbyte* buffer, int imageSize, int contextualSize);
        [DllImport(Sdk)] public static extern int XRay_LoadCorrectionImageFile(void* handle, sbyte* path);
    }

    public partial class Device630
    {
        private int lastResult;
        private int imageFileSize;
        private int contextualDatasSize;
        /// <summary>
        /// These are static, so the callbacks are registered once and shared by every Device630 in
        /// the process.
        /// </summary>
        private static myCALLBACKDelegate notificationCallback;
        private static myCALLBACKEventDelegate deviceEventCallback;

        /// <summary>
        /// Zero counts as success, so a search that finds no sensor passes; for example, -5 fails
        /// and is kept for GetLastError.
        /// </summary>
        private bool Check(int result)
        {
            lastResult = result;
            return result >= 0;
        }

        /// <summary>
        /// Registers the plug and X-ray callbacks once for the process; the handles keep them
        /// alive while the SDK holds them.
        /// </summary>
        private unsafe void InitCallbacks()
        {
            // A second instance returns here and does not register the callbacks again.
            if (notificationCallback != null)
                return;
            notificationCallback = CallBackNotification;
            deviceEventCallback = CallBackEventDevice;
            CallbackHandle = GCHandle.Alloc(notificationCallback);
            gchDevice = GCHandle.Alloc(deviceEventCallback);
            NativeMethods.XRay_RegisterCallbacks(notificationCallback, deviceEventCallback);
        }

        /// <summary>
        /// Allocates the device info block the searches fill; the path is the SDK's device
        /// filter and may be empty.
        /// </summary>
        public unsafe bool Create(string devicePath)
        {
            Module1.kj++;
            // The block is zeroed on the next line, so DeviceID reads empty until a search fills
            // it.
            vDeviceInfo = (XRay_DEVICE_INFO*)Module1.@new(sizeof(XRay_DEVICE_INFO));
            *vDeviceInfo = default(XRay_DEVICE_INFO);
            return vDeviceInfo != null;
        }

        /// <summary>
        /// Returns how many sensors are plugged and keeps the first one's id.
        /// </summary>
        public unsafe int SearchDevices()
        {
            // The block holds one record, so a maxCount of 1 keeps the SDK from writing past it.
            int count = NativeMethods.XRay_SearchDevices(vDeviceInfo, 1);
            // A failing result and zero sensors both clear DeviceID and return 0; a failure's code
            // stays in lastResult.
            if (!Check(count) || count == 0)
            {
                DeviceID = "";
                return 0;
            }
            // Reads the id as ANSI up to its first null byte.
            DeviceID = new string(vDeviceInfo->DeviceID);
            return count;
        }

        public unsafe bool OpenDevice()
        {
            // An already open handle returns true without reopening.
            if (vDeviceHandle != null)
                return true;
            void* handle = null;
            // Uses the id left by the last search; after Create without a search, it is the
            // zeroed, empty id.
            bool ok = Check(NativeMethods.XRay_OpenDevice(vDeviceInfo->DeviceID, &handle));
            vDeviceHandle = ok ? handle : null;
            DeviceUnplugged = !ok;
            return ok;
        }

        public unsafe void CloseDevice()
        {
            // Nulling the handle makes a repeated close do nothing and lets OpenDevice open the
            // device again.
            if (vDeviceHandle != null)
            {
                NativeMethods.XRay_CloseDevice(vDeviceHandle);
                vDeviceHandle = null;
            }
        }

        public unsafe void GetParameters()
        {
            XRay_PARAMETERS p = new XRay_PARAMETERS();
            // On failure the properties keep their previous values.
            if (!Check(NativeMethods.XRay_GetParameters(vDeviceHandle, ref p)))
                return;
            Width = p.Width;
            Height = p.Height;
            IntegrationTime = p.IntegrationTime;
            IntegerMode = p.IntegrationMode;
            BiningMode = p.BinningMode;
            TriggerMode = p.TriggerMode;
            TriggeringLevel = p.TriggerLevel;
            ChainOffsetSelection = p.ChainOffsetSelection;
            ManualChainOffset = p.ManualChainOffset;
            // Any nonzero value counts as true; SetParameters sends it back as 1 or 0.
            AutoRearm = p.AutoRearm != 0;
            Gain = p.Gain;
            XRayTimeout = p.XRayTimeout;
            ArmMode = p.ArmMode;
            PictureBuffer = p.PictureBuffer;
        }

        public unsafe bool SetParameters()
        {
            // Every field is sent, so a property never read from the device goes out with whatever
            // value it currently holds.
            XRay_PARAMETERS p = new XRay_PARAMETERS
            {
                Width = Width, Height = Height, IntegrationTime = IntegrationTime,
                IntegrationMode = IntegerMode, BinningMode = BiningMode, TriggerMode = TriggerMode,
                TriggerLevel = TriggeringLevel, ChainOffsetSelection = ChainOffsetSelection,
                ManualChainOffset = ManualChainOffset, AutoRearm = AutoRearm ? 1 : 0, Gain = Gain,
                XRayTimeout = XRayTimeout, ArmMode = ArmMode, PictureBuffer = PictureBuffer
            };
            return Check(NativeMethods.XRay_SetParameters(vDeviceHandle, ref p));
        }

        public unsafe void GetSensorInfo()
        {
            XRay_SENSOR_INFO s = new XRay_SENSOR_INFO();
            if (!Check(NativeMethods.XRay_GetSensorInfo(vDeviceHandle, ref s)))
                return;
            vSensorType = s.SensorType;
            // Only code 1 is named IO_600 and any other code IO_500; only speed 2 is named high
            // speed. vSensorType keeps the raw code for Product600Device.GetSensorType.
            SensorType = s.SensorType == 1 ? "IO_600" : "IO_500";
            SensorSpeed = s.SensorSpeed == 2 ? "USB High Speed" : "USB Full Speed";
            ControllerModel = s.ControllerModel;
            FirmwareNumber = s.FirmwareNumber;
            FirmwareRev = s.FirmwareRev;
            FirmwareSerialNum = s.FirmwareSerialNum;
            CustomField1 = s.CustomField1;
            CustomField2 = s.CustomField2;
            UserInfo = s.UserInfo;
        }

        /// <summary>
        /// Writes the custom fields back to the sensor.
        /// </summary>
        public unsafe void SetSensoInfo()
        {
            // The current record is read first, so every field except the two custom fields is
            // written back unchanged. Null custom fields are sent as empty.
            XRay_SENSOR_INFO s = new XRay_SENSOR_INFO();
            if (!Check(NativeMethods.XRay_GetSensorInfo(vDeviceHandle, ref s)))
                return;
            s.CustomField1 = CustomField1 ?? "";
            s.CustomField2 = CustomField2 ?? "";
            Check(NativeMethods.XRay_SetSensorInfo(vDeviceHandle, ref s));
        }

        public unsafe bool ArmSensor()
        {
            // The flags are cleared before arming, so a cancel from an earlier acquisition does
            // not end the new wait.
            XrayDetected = false;
            CancelAquisition = false;
            return Check(NativeMethods.XRay_ArmDevice(vDeviceHandle, ArmMode));
        }

        public unsafe void DisarmSensor()
        {
            // The flag is set before disarming, so a WaitForImage that returns because of the
            // disarm reports -1 rather than an error.
            CancelAquisition = true;
            NativeMethods.XRay_DisarmDevice(vDeviceHandle);
        }

        /// <summary>
        /// Waits up to timeout ms: more than 0 when an image is ready, 0 on an error, less than 0
        /// when the acquisition was cancelled.
        /// </summary>
        public unsafe int WaitForImage(int timeout)
        {
            int result = NativeMethods.XRay_WaitForImage(vDeviceHandle, timeout);
            // A cancel takes precedence even when an image arrived.
            if (CancelAquisition)
                return -1;
            if (result > 0)
            {
                // The sizes are cached for GetImageFileSize and GetContextualDatasSize, which
                // callers read to size the buffer given to GetImageFile.
                Check(NativeMethods.XRay_GetImageFileSize(vDeviceHandle, out imageFileSize, out contextualDatasSize));
                return 1;
            }
            // A timeout (0) and an error (negative) both return 0; the raw code is kept for
            // GetLastError.
            lastResult = result;
            return 0;
        }

        public int GetImageFileSize()
        {
            return imageFileSize;
        }

        public int GetContextualDatasSize()
        {
            return contextualDatasSize;
        }

        /// <summary>
        /// The SDK writes into the caller's buffer, so it must hold the sizes passed here.
        /// </summary>
        public unsafe bool GetImageFile(int imageSize, int contextualSize, sbyte* buffer)
        {
            return Check(NativeMethods.XRay_GetImageFile(vDeviceHandle, buffer, imageSize, contextualSize));
        }

        public unsafe bool LoadCorrectionImageFile(sbyte* path)
        {
            // CalFileLoaded reflects only the latest attempt; a failed load clears it.
            CalFileLoaded = Check(NativeMethods.XRay_LoadCorrectionImageFile(vDeviceHandle, path));
            return CalFileLoaded;
        }

        public string GetLastError()
        {
            // Describes the latest stored result, which may come from a call that succeeded.
            return mResultToString(lastResult);
        }
    }
}
