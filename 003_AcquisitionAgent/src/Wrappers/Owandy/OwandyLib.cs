using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Acquisition_Agent.Wrappers.Owandy
{
    /// <summary>
    /// Entry points into the native sensor drivers; every call runs unmanaged code, so struct
    /// layouts and calling conventions here must match the native headers byte for byte.
    /// </summary>
    public static class OwandyLib
    {
    
        /// <summary>
        /// Declared without a calling convention, so it uses the platform default, StdCall, unlike
        /// the PanOw3D imports below, which state Cdecl explicitly.
        /// </summary>
        [DllImport("IngxCliD.dll")]
        public static extern int XRaySensorOpen(IntPtr hWndParent);

        [DllImport("IngxCliD.dll")]
        public static extern int XRaySensorClose();

        /// <summary>
        /// Returns a native handle or pointer to the image; the managed side gets only the IntPtr
        /// and has to read the bitmap through it.
        /// </summary>
        [DllImport("IngxCliD.dll")]
        public static extern IntPtr XRaySensorGetDIB();

        [DllImport("IngxCliD.dll")]
        public static extern Int32 XRaySensorIsImageAvailable();

        [DllImport("IngxCliD.dll")]
        public static extern Int32 XRaySensorGetExpoLevel();

        /// <summary>
        /// The name is cased "Xray" rather than "XRay"; the entry point is matched by this exact
        /// name, so renaming the method breaks the binding.
        /// </summary>
        [DllImport("IngxCliD.dll")]
        public static extern Int32 XraySensorSet16BitMode(Int32 nMode);

        [DllImport("IngxCliD.dll")]
        public static extern Int32 XRaySensorGetSensorState();

        [DllImport("IngxCliD.dll")]
        public static extern Int32 XRaySensorEnableSensor(Int32 bEnableIt);

        [DllImport("IngxCliD.dll")]
        public static extern Int32 XRaySensorGetEnableStatus();
        
        /// <summary>
        /// A C# bool with no MarshalAs is sent as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("IngxCliD.dll")]
        public static extern Int32 XRaySensorShowConfigDialog(IntPtr hWndParent, bool reserved);
        

        //////////////////////////////////////////////////
        //  3D specific functions from PanOw3D.dll      //
        //////////////////////////////////////////////////
        [DllImport("PanOw3D.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PanOw3D_AcquireImageOrVolume(IntPtr hWndParent, Int32 nBitPerPixel2D, Int32 nBitPerPixel3D);

        /// <summary>
        /// Cdecl is stated on every PanOw3D import; if it is dropped the default StdCall is used,
        /// and the stack is cleaned up wrongly after each call.
        /// </summary>
        [DllImport("PanOw3D.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PanOw3D_ShowConfigDialog(IntPtr hWndParent);

        /// <summary>
        /// Passed by ref so the native side can fill in the caller's struct; dwSize is the struct's
        /// size field.
        /// </summary>
        [DllImport("PanOw3D.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PanOw3D_GetImageOrVolume(ref IMaxImageInfo imageInfo);

        /// <summary>
        /// Both structs go by ref; the strings in VolumeDicomInfo are marshalled as ANSI pointers
        /// and hold only for the length of the call.
        /// </summary>
        [DllImport("PanOw3D.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PanOw3D_SaveVolume(ref VolumeDicomInfo volumeDicomInfo, ref IMaxImageInfo imageInfo);

        /// <summary>
        /// The folder is sent as an ANSI string, so characters outside the current code page do not
        /// survive.
        /// </summary>
        [DllImport("PanOw3D.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PanOw3D_FinishLastAcquisition([MarshalAs(UnmanagedType.LPStr)] string lpszFolder);

        /// <summary>
        /// Pack = 1 removes all padding: the two bytes are followed at once by the uints, so fields
        /// sit at offsets 0, 1, 2, 6, 10 and so on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ExpoData
        {
            public byte prognum;                    // program number
            /// <summary>
            /// Only three bits are used, so values run from 0 to 7 and fall into the three volume
            /// bands shown.
            /// </summary>
            public byte mode;                       // mode (3bits): // 5,6 or 7 = high vol  2,3 or 4 = std vol  0 or 1 = low vol
            public uint V;                          // voltage in kV
            public uint uA;                         // current in uA
            public uint ms;                         // exposure time in milliseconds
            public uint shotnum;                    // shot number
            public short rsrv0;
            /// <summary>
            /// ByValTStr uses the struct's default ANSI charset, so this is an inline 36-byte
            /// buffer; a longer string is cut to fit.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 36)]
            public String rsrv1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
            public String Signature;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
            public String rsrv2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 44)]
            public String rsrv3;
        }

        /// <summary>
        /// Packed with no padding, so the IntPtr fields shift later offsets between 32-bit and
        /// 64-bit processes; the native library has to match the process bitness.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IMaxImageInfo
        {
            public uint dwSize;                     // struct size
            public uint dwIsVolume;                 // 0 if 2D image, 1 if volume
            public IntPtr rsrv4;
            public uint dwNumberOfSlices;
            public uint dwXPixelsPerMeter;
            public uint dwYPixelsPerMeter;
            public uint dwZPixelsPerMeter;
            /// <summary>
            /// Handle to the 2D image data; it is set by the native side, not allocated here.
            /// </summary>
            public IntPtr hDib;
            public uint dwRows;
            public uint dwColumns;
            public uint rsrv5;
            public uint dwBitsPerPixel2D;
            public double Average;
            public double Min;
            public double Max;
            public uint Dap;
            public uint dwBitsPerPixel3D;
            /// <summary>
            /// Embedded by value, so the whole ExpoData block, not a pointer to it, sits at the end
            /// of this struct.
            /// </summary>
            public ExpoData ExpoData;
        }

        /// <summary>
        /// Every string is a pointer to an ANSI string, so the native side sees a table of char
        /// pointers followed by 110 more pointers for rsrv.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct VolumeDicomInfo
        {
            public uint Size;                       // structure size
            [MarshalAs(UnmanagedType.LPStr)] public string Folder;                 // saving folder
            /// <summary>
            /// Give only the base name; the library adds the extensions and suffixes itself.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)] public string FileName;               // Only the base file name, extensions will be provided by pan dll: 
                                                    // For example: file names that will be used: base file name = B3368B3F.imx
                                                    // dicom files = B3368B3F_1 for volume dicom, and B3368B3F (The same file name will be used) for the 2d image.
            [MarshalAs(UnmanagedType.LPStr)] public string PatientName;            // Not empty field limited to 64 characters
            /// <summary>
            /// Like PatientName, this must not be empty and is limited to 64 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)] public string PatientID;              // Not empty field limited to 64 characters
            [MarshalAs(UnmanagedType.LPStr)] public string BirthDate;              // Format: YYYYMMDD (19801008)
            [MarshalAs(UnmanagedType.LPStr)] public string Sex;                    // "F" or "M" or "O"
            [MarshalAs(UnmanagedType.LPStr)] public string MediaStorageSOPInstanceUID;
            [MarshalAs(UnmanagedType.LPStr)] public string StudyInstanceUID;
            [MarshalAs(UnmanagedType.LPStr)] public string SeriesInstanceUID;      // Not empty series instance UID 
            [MarshalAs(UnmanagedType.LPStr)] public string StudyID;
            [MarshalAs(UnmanagedType.LPStr)] public string FrameOfReferenceUID;
            [MarshalAs(UnmanagedType.LPStr)] public string AccessionNumber;
            [MarshalAs(UnmanagedType.LPStr)] public string InstitutionName;
            [MarshalAs(UnmanagedType.LPStr)] public string InstitutionAddress;
            [MarshalAs(UnmanagedType.LPStr)] public string ReferringPhysiciansName;
            [MarshalAs(UnmanagedType.LPStr)] public string AcquisitionDate;
            [MarshalAs(UnmanagedType.LPStr)] public string AcquisitionTime;
            /// <summary>
            /// The array must hold exactly 110 entries when marshalled; a shorter or null array
            /// does not match the fixed native layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 110)]
            public IntPtr[] rsrv;                   // we suggest use the 2 first fields to overcome a drawback in the FOV acquisition method,
                                                    // The Provider can put for example the total time in the first field of the array
        }

    }
}
