/*
 * Declares the managed signatures and data structures for calling the CMOS sensor library
 * IO_API.dll. It covers device open, close and suspend, X-ray and dark image acquisition, trigger
 * photodiode data, event waiting, and customer code and flash storage. The class holds no state
 * and no logic of its own. Callers keep the IntPtr handle returned by an open function and pass it
 * to every other call, and they allocate the buffers the library fills, with lengths coming back
 * through out or ref parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace Acquisition_Agent.Wrappers.Hamamatsu
{
    /// <summary>
    /// This file contains API to access to Cmos sensor.
    /// </summary>
    class IO_API
    {
        /// <summary>
        /// Same value Win32 uses for an invalid handle; handles returned by the open functions can
        /// be compared against it.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// Has no StructLayout attribute, so the C# default sequential layout applies: fields
        /// marshal in declared order with natural alignment, and reordering or retyping them
        /// changes what the native side reads.
        /// </summary>
        public struct UnitIntegrationParameter
        {
            public ushort Xray_Incident_Threshold;
            public ushort Xray_Integration_End_Threshold;
            public double Integration_Time;
        }

        /// <summary>
        /// Nests UnitIntegrationParameter by value, so the native side receives it inline after
        /// Mode rather than through a pointer.
        /// </summary>
        public struct UnitXrayImage
        {
            public byte Mode;
            public UnitIntegrationParameter IntegParam;
        }

        public struct UnitSensorInformation
        {
            public UnitIntegrationParameter IntegParam;
            public ushort Lot_Serial_No;
            public byte Sensor_Type;
            public byte Firmware_Version;
        }

        /// <summary>
        /// Each member is a single bit distinct from the ImageEvents bits, so one status word can
        /// carry both kinds at once; test a bit with bitwise AND.
        /// </summary>
        public enum AbortEvents
        {
            CMOSUSB_EVENT_INTERNAL_ABORT = 0x10000000,
            CMOSUSB_EVENT_USER_ABORT = 0x20000000,
        }

        public enum ImageEvents
        {
            CMOSUSB_EVENT_IMAGE_STARTED = 0x00000001,
            CMOSUSB_EVENT_IMAGE_STOPPED = 0x00000002,
        }

        #region externs
        /// <summary>
        /// No CallingConvention is given, so the platform default (stdcall on 32-bit Windows)
        /// applies here and in every declaration except HPK_WaitEvent; DeviceGUID is marshaled as a
        /// null-terminated ANSI string.
        /// </summary>
        [DllImport("IO_API.dll")]
        public static extern IntPtr USB_SetVid(UInt16 VID, [MarshalAs(UnmanagedType.LPStr)] String DeviceGUID);

        [DllImport("IO_API.dll")]
        public static extern IntPtr USB_OpenDevice(UInt16 ProductID);

        /// <summary>
        /// Takes a serial number as well as the product ID, to choose among several units.
        /// </summary>
        [DllImport("IO_API.dll")]
        public static extern IntPtr USB_OpenTargetDevice(UInt16 ProductID, UInt16 SerialNo);

        [DllImport("IO_API.dll")]
        public static extern IntPtr USB_OpenPipe(IntPtr DeviceHandle);

        [DllImport("IO_API.dll")]
        public static extern void USB_CloseDevice(IntPtr DeviceHandle);

        [DllImport("IO_API.dll")]
        public static extern UInt32 USB_SuspendDevice(IntPtr DeviceHandle, uint SuspendDelay);

        [DllImport("IO_API.dll")]
        public static extern UInt32 USB_ResumeDevice(IntPtr DeviceHandle);

        [DllImport("IO_API.dll")]
        public static extern UInt32 USB_GetSuspendTime(IntPtr DeviceHandle, ref UInt32 Time);

        [DllImport("IO_API.dll")]
        public static extern UInt32 USB_SetDefaultSystemSuspendTime(IntPtr DeviceHandle, UInt32 Time);

        /// <summary>
        /// With [Out], the marshaler copies native writes back into ImageData, which the caller
        /// must size beforehand; bufferLength is written by the library.
        /// </summary>
        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_GetXrayImage(IntPtr DeviceHandle, [Out] Byte[] ImageData, out UInt32 bufferLength, ref UnitXrayImage XrayImage);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_GetXrayCorrectionImage(IntPtr DeviceHandle, [Out] Byte[] ImageData, out UInt32 bufferLength, ref UnitXrayImage XrayImage);

        /// <summary>
        /// Takes the integration time by value rather than in a UnitXrayImage structure.
        /// </summary>
        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_GetDarkImageForSize3(IntPtr DeviceHandle, [Out] Byte[] ImageData, out UInt32 bufferLength, double Integration_Time);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_AbortBulkPipe(IntPtr DeviceHandle);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_ForceTrigAndGetDummy(IntPtr DeviceHandle, [Out] Byte[] ImageData, out UInt32 bufferLength, ref UnitXrayImage XrayImage);

        /// <summary>
        /// Samples come back as 16-bit values in TrigPdData, and IntegParam is passed by reference
        /// so the library can read or update it.
        /// </summary>
        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_GetTrigPdData(IntPtr DeviceHandle, double AcquisitionTime, [Out] UInt16[] TrigPdData, out UInt32 bufferLength, ref UnitIntegrationParameter IntegParam);

        /// <summary>
        /// Fills two separate output arrays in one call, sharing a single bufferLength output.
        /// </summary>
        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_GetTrigPdDataForSize3(IntPtr DeviceHandle, double AcquisitionTime, [Out] UInt16[] TrigPdData1, [Out] UInt16[] TrigPdData2, out UInt32 bufferLength);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_StopTrigPdData(IntPtr DeviceHandle, [Out] Byte[] Buffer, out UInt32 bufferLength, ref UnitIntegrationParameter IntegParam);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_GetAcquisitionCount(IntPtr DeviceHandle, double AcquisitionTime, ref UInt32 AcquisitionCount);

        /// <summary>
        /// SensorInfo is an out parameter, so the library fills it and the caller need not
        /// initialize it.
        /// </summary>
        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_GetSensorInformation(IntPtr DeviceHandle, ref UnitIntegrationParameter IntegParam, out UnitSensorInformation SensorInfo);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_StartIntegration(IntPtr DeviceHandle);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_StartXrayMonitoring(IntPtr DeviceHandle);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_StopXrayMonitoring(IntPtr DeviceHandle);

        /// <summary>
        /// Byte[] without [Out]: byte arrays are blittable and pinned for the call, so native
        /// writes still appear in the managed array.
        /// </summary>
        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_PrepareXrayMonitoring(IntPtr DeviceHandle, Byte[] XrayData, UInt32 bufferLength);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_AcquireImage(IntPtr DeviceHandle, Byte[] XrayData, out UInt32 bufferLength, Byte[] SensorStatus);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_SimpleImageAcquisition(IntPtr DeviceHandle, Byte[] XrayData, out UInt32 bufferLength, Byte[] SensorStatus);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_ReadTypeNumber(IntPtr DeviceHandle, Byte[] Buffer);

        /// <summary>
        /// The only declaration using Cdecl; the convention must match the native export, or the
        /// stack is left unbalanced on 32-bit. pEventStatus is passed by reference so the library
        /// can write a status into it.
        /// </summary>
        [DllImport("IO_API.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 HPK_WaitEvent(IntPtr DeviceHandle, ref UInt32 pEventStatus, UInt32 timeout, IntPtr hAbortEvent);

        /// <summary>
        /// Buffer and Code are passed as pinned byte arrays, and Index is passed by value.
        /// </summary>
        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_WriteCustomerCode(IntPtr DeviceHandle, Byte[] Buffer, UInt32 Index, Byte[] Code);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_ReadCustomerCode(IntPtr DeviceHandle, Byte[] Buffer, UInt32 Index, Byte[] Code);

        /// <summary>
        /// UInt16[,] is passed as one contiguous block in row-major order, so the first index
        /// selects the row.
        /// </summary>
        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_GetXrayImageVerifyPreProcess(IntPtr DeviceHandle, UInt16[,] Buffer);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_GetXrayCorrectionImageVerifyPreProcess(IntPtr DeviceHandle, UInt16[,] Buffer);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_SimpleImageVerifyPreProcess(IntPtr DeviceHandle, UInt16[,] Buffer);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_ReadCustomerDataFlash(IntPtr DeviceHandle, Byte[] Name, Byte[] Buffer, UInt32 BufferLength);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_BurstReadCustomerDataFlash(IntPtr DeviceHandle, Byte[] Name, Byte[] Buffer, UInt32 BufferLength);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_WriteCustomerDataFlash(IntPtr DeviceHandle, Byte[] Name, Byte[] Buffer, UInt32 BufferLength);

        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_EraseCustomerDataFlash(IntPtr DeviceHandle);

        /// <summary>
        /// BufferLength is passed by reference so the library can write a value back.
        /// </summary>
        [DllImport("IO_API.dll")]
        public static extern UInt32 HPK_CheckCustomerSpaceFlash(IntPtr DeviceHandle, ref UInt32 BufferLength);

        #endregion externs
    }
}
