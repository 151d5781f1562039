/*
 * Value structs that carry an image buffer, device-service status and device descriptions, with
 * methods to clear, fill and copy them, partly through unmanaged memory. In Image, a nonzero
 * ActualDataSize marks a finished image and decides how much data is copied. DeviceServiceStatus
 * keeps device names both as managed strings and as unmanaged UTF-16 pointers that it allocates
 * and frees itself.
 */
#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using SolriDor.Filters;

namespace SolriDor.Win32
{
    public struct Image
    {
        public uint Width;
        public uint Height;
        public uint LineNumberOfDWords;
        public ushort NumberOfBitsPerPixel;
        public uint ActualDataSize;
        public byte[] Data;

        public bool ImageCompleted
        {
            // When this property is exposed through interop, the bool marshals as a single byte
            // rather than the default four-byte form.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Only ActualDataSize matters here, so an image with a width and height but no
                // data size still counts as incomplete.
                return (ActualDataSize == 0) ? false : true;
            }
        }
        public void Reset()
        {
            Data = null;
            Width = 0;
            Height = 0;
            LineNumberOfDWords = 0;
            NumberOfBitsPerPixel = 0;
            ActualDataSize = 0;
        }

        /// <summary>
        /// Clears the geometry but keeps Data, so an allocated buffer can be reused for the next
        /// image.
        /// </summary>
        public void ResetInfo()
        {
            Width = 0;
            Height = 0;
            LineNumberOfDWords = 0;
            NumberOfBitsPerPixel = 0;
            ActualDataSize = 0;
        }

        public void InitializeData(uint length)
        {
            Data = new byte[length];
        }

        /// <summary>
        /// The boxed source must be an Image, or the casts throw. The target's Data must already be
        /// allocated, through InitializeData, and be at least as long as the source's Data, because
        /// the whole source buffer is copied rather than just ActualDataSize bytes.
        /// </summary>
        public void InitializeImage(ValueType source)
        {
            Width = ((Image)source).Width;
            Height = ((Image)source).Height;
            LineNumberOfDWords = ((Image)source).LineNumberOfDWords;
            NumberOfBitsPerPixel = ((Image)source).NumberOfBitsPerPixel;
            ActualDataSize = ((Image)source).ActualDataSize;

			if (ActualDataSize != 0)
				Array.Copy(((Image)source).Data, Data, ((Image)source).Data.Length);
        }

        /// <summary>
        /// Copies exactly ActualDataSize bytes, not Data.Length, so destData must point to at least
        /// that many writable bytes.
        /// </summary>
        public unsafe void CopyData(byte* destData)
        {
            IntPtr destPtr = (IntPtr)destData;

            Marshal.Copy(Data, 0, destPtr, (int)ActualDataSize); 
        }
    }

    public struct DeviceServiceStatus
    {
        public int ErrorCode;
        public String ErrorDescription;
        public String ExceptionDescription;
        public uint NumberOfDevices;
        public List<String> Devices;
		public List<IntPtr> DevicesPtrs;
		public String Command;
        public DeviceStatusType DeviceStatus;

        private bool isInitialized;

        public bool IsInitialized
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return isInitialized;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                isInitialized = value;
            }
        }

        public void Reset()
        {
            isInitialized = false;

            ErrorCode = 0;
            ErrorDescription = String.Empty;
            ExceptionDescription = String.Empty;

            // This has to run before the lists are nulled so that the unmanaged pointers are still
            // reachable and get freed.
            ResetDevices();

            Devices = null;
			DevicesPtrs = null;
			Command = String.Empty;
            DeviceStatus = DeviceStatusType.Uninitialized;
        }

        public void ResetDevices()
        {
            NumberOfDevices = 0;
            Devices?.Clear();

			var ptrs = DevicesPtrs;

			if (ptrs != null)
			{
				foreach (var item in ptrs)
				{
					// Each pointer is released with FreeHGlobal, matching the StringToHGlobalUni
					// allocation in SetDevicesPtrs.
					Marshal.FreeHGlobal(item);
				}

				DevicesPtrs.Clear();
			}
        }

        /// <summary>
        /// Call this before SetDevicesPtrs, which adds to DevicesPtrs without checking it for null.
        /// </summary>
        public void InitializeDevices()
        {
            if (Devices == null)
                Devices = new List<String>();
			if (DevicesPtrs == null)
				DevicesPtrs = new List<IntPtr>();
        }

		/// <summary>
		/// Allocates one unmanaged string per device and appends it; for example, three names give
		/// NumberOfDevices 3 and three new pointers. Existing pointers are not cleared, so call
		/// ResetDevices first to free the previous set.
		/// </summary>
		public void SetDevicesPtrs()
		{
			var devices = Devices;

			if (devices != null)
			{
				NumberOfDevices = (uint)devices.Count;

				foreach (var device in Devices)
				{
					var ptr = Marshal.StringToHGlobalUni(device);
					DevicesPtrs.Add(ptr);
				}
			}
		}
    }

    public struct DeviceInfo
    {
        public String Description;
        public String Name;
        public String Manufacturer;
        public String SerialNumber;
        public String HostID;
        public String HostIP;
        public String NetMask;
        public String Gateway;
        public String HardwareVersion;
        public String FirmwareVersion;
        public int XRayTimeOut;
        public String SensorType;
        public int ArmRequired;
        public ushort MaxDepthBytes;
        public ushort MaxHeight;
        public ushort MaxWidth;
        public uint MaxBufferSize;

        /// <summary>
        /// Has the same effect as calling ResetInfo and then ResetParameters.
        /// </summary>
        public void Reset()
        {
            ResetInfo();

            ProjectionType = String.Empty;
            Voltage = String.Empty;
            Current = String.Empty;
        }

        public void ResetInfo()
        {
            Description = String.Empty;
            Name = String.Empty;
            Manufacturer = String.Empty;
            SerialNumber = String.Empty;
            HostID = String.Empty;
            HostIP = String.Empty;
            NetMask = String.Empty;
            Gateway = String.Empty;
            HardwareVersion = String.Empty;
            FirmwareVersion = String.Empty;
            XRayTimeOut = 0;
            MaxDepthBytes = 0;
            MaxHeight = 0;
            MaxWidth = 0;
            MaxBufferSize = 0;
        }

        public void ResetParameters()
        {
            ProjectionType = String.Empty;
            Voltage = String.Empty;
            Current = String.Empty;
        }

        public String ProjectionType;
        public String Voltage;
        public String Current;
    }
}
