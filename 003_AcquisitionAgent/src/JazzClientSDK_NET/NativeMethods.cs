/*
 * Declares the managed P/Invoke bindings to the native JazzClientSDK.dll that the rest of the
 * program calls to drive sensors and handle images. The bindings cover server connection and SDK
 * lifetime, sensor enumeration and status queries, a global event callback, acquisition settings
 * and image retrieval per sensor handle, and image-processing, LUT and file helpers that work on
 * caller-supplied unmanaged buffers. Sensor-specific calls take the Int64 handle returned by
 * Jazz_GetSensorHandleByIndex. Results come back through ref parameters or caller buffers, and
 * each call reports success or failure only through its JazzStatusCode return value.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace JazzClientSDK_NET
{
    /// <summary>
    /// Every extern here binds to the same DLL with the StdCall convention and returns
    /// JazzSDKTypes.JazzStatusCode, so failures show up as status codes the caller has to check.
    /// The only exceptions are interop ones: DllNotFoundException if the DLL cannot be loaded on
    /// the first call, or EntryPointNotFoundException if an export name does not resolve.
    /// </summary>
    public class NativeMethods
    {
        /// <summary>
        /// The server string is marshaled as a null-terminated ANSI string, so characters outside
        /// the current ANSI code page will not survive. The port default is filled in by the C#
        /// compiler at each call site that omits it.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_ServerConnect([MarshalAs(UnmanagedType.LPStr)] string ServerString, int port = 27115);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_ServerDisconnect();
        /// <summary>
        /// Binds to the wide-character export, so the StringBuilder receives UTF-16 text. Its
        /// capacity has to match the bufferSize passed in, and because bufferSize is passed by
        /// reference the native side can write a value back into it.
        /// </summary>
        [DllImport("JazzClientSDK.dll", EntryPoint = "Jazz_GetVersionInfoW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetVersionInfo(StringBuilder versionInfoBuffer, ref uint bufferSize);
        
        /// <summary>
        /// When called with no argument, the compiler passes LogLevel.OFF_LEVEL. Jazz_SetLogLevel
        /// can change the level later.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_Initialize(JazzSDKTypes.LogLevel logLevel = JazzSDKTypes.LogLevel.OFF_LEVEL);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_Close();
        /// <summary>
        /// MarshalAs(UnmanagedType.I1) marshals the flag as a single byte instead of the default
        /// four-byte Win32 BOOL. The other ref bool and bool parameters that carry this attribute
        /// are marshaled the same way.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_IsInitialized([MarshalAs(UnmanagedType.I1)] ref bool IsInitialized);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetLogLevel(JazzSDKTypes.LogLevel logLevel);
        
        /// <summary>
        /// Reports how many sensors there are. Together with Jazz_GetSensorHandleByIndex it lets
        /// callers walk the sensors and collect handles.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetNumberOfSensors(ref uint sensorCount);
        /// <summary>
        /// The Int64 written here is the handle that the sensor-specific functions below take as
        /// their first argument.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetSensorHandleByIndex(uint index, ref Int64 sensorHandle);
        /// <summary>
        /// The struct is passed by reference, so the native code writes into the caller's instance.
        /// Its managed layout in JazzSDKTypes must match what the native function expects, or
        /// fields will come back misaligned. The same holds for every other ref struct parameter in
        /// this class.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetSensorInfo(Int64 sensorHandle, ref JazzSDKTypes.Jazz_SensorInfo sensorInfo);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetExtendedSensorInfo(Int64 sensorHandle, ref JazzSDKTypes.Jazz_ExtendedSensorInfo extendedSensorInfo);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetSensorStatistics(Int64 sensorHandle, ref JazzSDKTypes.Jazz_SensorStatistics sensorStatistics);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetLicenseInfo(Int64 sensorHandle, ref JazzSDKTypes.Jazz_LicenseInfo licenseInfo);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_IsSensorConnected(Int64 sensorHandle, [MarshalAs(UnmanagedType.I1)] ref bool IsConnected);

        /// <summary>
        /// The native side keeps only a function pointer built from this delegate. The caller must
        /// hold a managed reference to the delegate for as long as it stays registered, because a
        /// collected delegate leaves the native code calling freed memory.
        /// Jazz_ClearGlobalEventCallback ends the registration.
        /// </summary>
        [DllImport("JazzClientSDK.dll", EntryPoint = "Jazz_SetGlobalStaticEventCallback", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetGlobalEventCallback(EventCallbackFunction pEventCallbackFunction);
        [DllImport("JazzClientSDK.dll", EntryPoint = "Jazz_ClearGlobalStaticEventCallback", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_ClearGlobalEventCallback();
        /// <summary>
        /// Binds to the same native export as the delegate overload but takes a raw function
        /// pointer, for example one from Marshal.GetFunctionPointerForDelegate. In that case the
        /// caller must keep the source delegate alive.
        /// </summary>
        [DllImport("JazzClientSDK.dll", EntryPoint="Jazz_SetGlobalStaticEventCallback", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetGlobalEventCallback(IntPtr pEventCallbackFunction);

        /// <summary>
        /// The stdcall attribute must match what the native side uses to invoke the callback. A
        /// long is the same type as Int64, so sensorHandle can be compared directly with handles
        /// from Jazz_GetSensorHandleByIndex.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void EventCallbackFunction(long sensorHandle, JazzSDKTypes.EventTypes eventType, int iEventDetail);

        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetTriggerMode(Int64 sensorHandle, JazzSDKTypes.Jazz_TriggerModes triggerMode);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetTriggerMode(Int64 sensorHandle, ref JazzSDKTypes.Jazz_TriggerModes triggerMode);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_IsSensorArmed(Int64 sensorHandle, [MarshalAs(UnmanagedType.I1)] ref bool IsArmed);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetBinningMode(Int64 sensorHandle, JazzSDKTypes.Jazz_BinningModes mode);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetBinningMode(Int64 sensorHandle, ref JazzSDKTypes.Jazz_BinningModes mode);
        /// <summary>
        /// Unlike most acquisition settings, this one takes no sensor handle, so it is set once
        /// rather than per sensor.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetOutputPixelFormat(JazzSDKTypes.Jazz_PixelFormats pixelFormat);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetOutputPixelFormat(ref JazzSDKTypes.Jazz_PixelFormats pixelFormat);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_IsImageReady(Int64 sensorHandle, [MarshalAs(UnmanagedType.I1)] ref bool IsImageReady);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetImageCount(Int64 sensorHandle, ref uint ImageCount);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetNextImageInfo(Int64 sensorHandle, ref JazzSDKTypes.Jazz_ImageInfo imageInfo);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetNextImageStatistics(Int64 sensorHandle, ref JazzSDKTypes.Jazz_ImageStatistics imageStatistics);
        /// <summary>
        /// imageData must point to unmanaged or pinned memory of at least imageBufferSize bytes.
        /// The marshaler does not pin or copy anything behind an IntPtr. imageBufferSize is passed
        /// by reference so the native call can read and update it, and Jazz_GetNextImageInfo gives
        /// per-image details before the pixels are fetched.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetNextImage(Int64 sensorHandle, IntPtr imageData, ref uint imageBufferSize, JazzSDKTypes.ImageOutputModes outputMode);
        /// <summary>
        /// The wait time is passed by reference, so the native function can write a value back into
        /// the caller's variable after the wait.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_WaitForImage(Int64 sensorHandle, ref uint WaitTimeinMsec);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_FlushImageQueue(Int64 sensorHandle);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_ManualTrigger(Int64 sensorHandle);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetTestPatternEnable(Int64 sensorHandle, [MarshalAs(UnmanagedType.I1)] bool bEnable);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetTestPatternEnable(Int64 sensorHandle, [MarshalAs(UnmanagedType.I1)] ref bool bEnable);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SimulateTrigger(Int64 sensorHandle, JazzSDKTypes.JazzSimulatedTriggerType type);
        /// <summary>
        /// This and the following image functions that take only width, height and an IntPtr work
        /// on the buffer in place. The memory must stay valid and unmoved for the whole call.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_RemoveOutliers(UInt32 ImageWidth, UInt32 ImageHeight, IntPtr pImageData, Int32 Threshold);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetDigitalGain(Int64 sensorHandle, Double DigitalGain);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetDigitalGain(Int64 sensorHandle, ref Double DigitalGain);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetFilterThreshold(Int64 sensorHandle, UInt32 Threshold);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetFilterThreshold(Int64 sensorHandle, ref UInt32 Threshold);
        /// <summary>
        /// UseSCurve has no MarshalAs attribute, so it goes out as a four-byte Win32 BOOL, unlike
        /// the I1 flags above. For example, Jazz_SetHistogramPercentiles(handle) compiles to a call
        /// that passes 2, 98, true and 1.0.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetHistogramPercentiles(Int64 sensorHandle, UInt32 LowPercentile = 2, UInt32 HighPercentile = 98, Boolean UseSCurve = true, Double Scale = 1.0);
        /// <summary>
        /// This is the extended form. It adds MinValue and MaxValue, which default to 0 and 4095 at
        /// the call site.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetHistogramPercentilesEx(Int64 sensorHandle, UInt32 LowPercentile = 2, UInt32 HighPercentile = 98, Boolean UseSCurve = true, Double Scale = 1.0, UInt32 MinValue = 0, UInt32 MaxValue = 4095);
        /// <summary>
        /// Every setting is a ref output, so the caller must pass initialized variables. The native
        /// side overwrites them with the sensor's current values.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetHistogramPercentiles(Int64 sensorHandle, ref UInt32 LowPercentile, ref UInt32 HighPercentile, ref Boolean UseSCurve, ref Double Scale);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetHistogramPercentilesEx(Int64 sensorHandle, ref UInt32 LowPercentile, ref UInt32 HighPercentile, ref Boolean UseSCurve, ref Double Scale, ref UInt32 MinValue, ref UInt32 MaxValue);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_HistogramEqualization(UInt32 ImageWidth, UInt32 ImageHeight, IntPtr pImageData, UInt32 LowPercentile = 2, UInt32 HighPercentile = 98, Boolean UseSCurve = true, Double Scale = 1.0);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_HistogramEqualizationEx(UInt32 ImageWidth, UInt32 ImageHeight, IntPtr pImageData, UInt32 LowPercentile = 2, UInt32 HighPercentile = 98, Boolean UseSCurve = true, Double Scale = 1.0, UInt32 MinValue = 0, UInt32 MaxValue = 4095);
        /// <summary>
        /// Tiling and clip limit are supplied per call here. Jazz_SetCLAHistogramEqualizationParams
        /// stores them per sensor instead.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_CLAHistogramEqualization(UInt32 ImageWidth, UInt32 ImageHeight, IntPtr pImageData, UInt32 RegionsX = 4, UInt32 RegionsY = 4, Double ClipLimit = 4.0);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetCLAHistogramEqualizationParams(Int64 sensorHandle, UInt32 RegionsX, UInt32 RegionsY, Double ClipLimit);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetCLAHistogramEqualizationParams(Int64 sensorHandle, ref UInt32 RegionsX, ref UInt32 RegionsY, ref Double ClipLimit);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetSharpenFilterParams(Int64 sensorHandle, Double Sigma, Double Weight, Double Threshold);
        /// <summary>
        /// The extended form adds percentile and value-range parameters, whose defaults of 1, 99, 0
        /// and 4095 differ from the histogram defaults of 2 and 98.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetSharpenFilterParamsEx(Int64 sensorHandle, Double Sigma, Double Weight, Double Threshold, UInt32 LowPercentile = 1, UInt32 HighPercentile = 99, UInt32 MinValue = 0, UInt32 MaxValue = 4095);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetSharpenFilterParams(Int64 sensorHandle, ref Double Sigma, ref Double Weight, ref Double Threshold);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetSharpenFilterParamsEx(Int64 sensorHandle, ref Double Sigma, ref Double Weight, ref Double Threshold, ref UInt32 LowPercentile, ref UInt32 HighPercentile, ref UInt32 MinValue, ref UInt32 MaxValue);
        /// <summary>
        /// When only the buffer arguments are given, the compiler supplies Sigma 2, Weight 0.5 and
        /// Threshold 0.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SharpenImage(UInt32 ImageWidth, UInt32 ImageHeight, IntPtr pImageData, Double Sigma = 2, Double Weight = 0.5, Double Threshold = 0);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SharpenImageEx(UInt32 ImageWidth, UInt32 ImageHeight, IntPtr pImageData, Double Sigma = 2, Double Weight = 0.5, Double Threshold = 0, UInt32 LowPercentile = 1, UInt32 HighPercentile = 99, UInt32 MinValue = 0, UInt32 MaxValue = 4095);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SetGamma(Int64 sensorHandle, Double Gamma);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetGamma(Int64 sensorHandle, ref Double Gamma);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_AdjustImage(UInt32 ImageWidth, UInt32 ImageHeight, IntPtr pImageData, Double Contrast, Double Brightness);
        /// <summary>
        /// Reads from one buffer and writes to another, so pOutputImageData must be a separate
        /// allocation large enough for the chosen output format.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_ConvertImage(UInt32 ImageWidth, UInt32 ImageHeight, IntPtr pInputImageData, IntPtr pOutputImageData, JazzSDKTypes.JazzImageOutputFormat Format);
        /// <summary>
        /// Width and height are passed by reference so the native call can write back the
        /// dimensions of the rotated image. Callers should read them after the call rather than
        /// reusing their old values.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_RotateImage(ref UInt32 ImageWidth, ref UInt32 ImageHeight, IntPtr pImageData, JazzSDKTypes.JazzImageRotateFormat Format);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_FlipImage(UInt32 ImageWidth, UInt32 ImageHeight, IntPtr pImageData, JazzSDKTypes.JazzImageFlipFormat Format);
        /// <summary>
        /// pLUTData is a caller-owned table, typically filled first by one of the
        /// Jazz_Calculate*LUT functions below.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_ApplyLUT(UInt32 ImageWidth, UInt32 ImageHeight, IntPtr pImageData, IntPtr pLUTData);
        /// <summary>
        /// The index and value arguments are UInt16. With all defaults, the call passes LowIndex 0,
        /// LowValue 0, HighIndex 4095 and HighValue 4095.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_CalculateLinearLUT(IntPtr pLUTData, UInt16 LowIndex = 0, UInt16 LowValue = 0, UInt16 HighIndex = 4095, UInt16 HighValue = 4095);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_CalculateGammaLUT(IntPtr pLUTData, Double GammaValue);
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_CalculateSCurveLUT(IntPtr pLUTData, UInt16 LowIndex = 0, UInt16 HighIndex = 4095, Double Scale = 1.0);
        /// <summary>
        /// Width, height and size are all ref, so the native side can write back the dimensions and
        /// byte count of the decimated image in the same buffer.
        /// </summary>
        [DllImport("JazzClientSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_DecimateImage(ref UInt32 ImageWidth, ref UInt32 ImageHeight, ref UInt32 ImageSize, IntPtr pImageData, UInt32 Decimation);
        /// <summary>
        /// Binds to the wide-character export, and the file name goes out as a UTF-16 LPWStr. The
        /// save and load bindings that follow do the same.
        /// </summary>
        [DllImport("JazzClientSDK.dll", EntryPoint = "Jazz_SaveRawImageW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SaveRawImage([MarshalAs(UnmanagedType.LPWStr)] String FileName, IntPtr imageData, UInt32 imageSize);
        [DllImport("JazzClientSDK.dll", EntryPoint = "Jazz_LoadRawImageW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_LoadRawImage([MarshalAs(UnmanagedType.LPWStr)] String FileName, IntPtr imageData, ref UInt32 imageSize);
        [DllImport("JazzClientSDK.dll", EntryPoint = "Jazz_SaveTiffImageW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SaveTiffImage([MarshalAs(UnmanagedType.LPWStr)] String FileName, IntPtr imageData, UInt32 imageSize, UInt32 ImageWidth, UInt32 ImageHeight, UInt32 BitDepth, [MarshalAs(UnmanagedType.I1)] bool bInvertImage);
        /// <summary>
        /// Every image property is an output here. imageSize is in/out so the caller can pass the
        /// buffer's capacity, and bImageInverted uses the one-byte bool form.
        /// </summary>
        [DllImport("JazzClientSDK.dll", EntryPoint = "Jazz_LoadTiffImageW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_LoadTiffImage([MarshalAs(UnmanagedType.LPWStr)] String FileName, IntPtr imageData, ref UInt32 imageSize, ref UInt32 ImageWidth, ref UInt32 ImageHeight, ref UInt32 BitDepth, [MarshalAs(UnmanagedType.I1)] ref bool bImageInverted);
        [DllImport("JazzClientSDK.dll", EntryPoint = "Jazz_SavePngImageW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_SavePngImage([MarshalAs(UnmanagedType.LPWStr)] String FileName, IntPtr imageData, UInt32 imageSize, UInt32 ImageWidth, UInt32 ImageHeight, UInt32 BitDepth);
        [DllImport("JazzClientSDK.dll", EntryPoint = "Jazz_LoadPngImageW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_LoadPngImage([MarshalAs(UnmanagedType.LPWStr)] String FileName, IntPtr imageData, ref UInt32 imageSize, ref UInt32 ImageWidth, ref UInt32 ImageHeight, ref UInt32 BitDepth);
        /// <summary>
        /// Copies length bytes from pBuffer, starting at startAddress, for the given sensor.
        /// Jazz_GetUserData reads the same range back into a caller buffer that must hold at least
        /// length bytes.
        /// </summary>
        [DllImport("JazzClientSDK.dll", EntryPoint = "Jazz_PutUserData", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_PutUserData(Int64 sensorHandle, UInt32 startAddress, IntPtr pBuffer, UInt32 length);
        [DllImport("JazzClientSDK.dll", EntryPoint = "Jazz_GetUserData", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern JazzSDKTypes.JazzStatusCode Jazz_GetUserData(Int64 sensorHandle, UInt32 startAddress, IntPtr pBuffer, UInt32 length);
    }
}
