/*
 * P/Invoke declarations for VistaScan.dll, with a status bitfield and an image-metadata struct.
 * All calls use Cdecl and return an int, and passing strings, buffers and struct data across the
 * native boundary is left to the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Acquisition_Agent.Wrappers.AirTechniques
{
    public static class VistaScan
    {
        /// <summary>
        /// As a plain C# struct this has sequential layout, so the field order and types must match
        /// the native definition exactly. Reordering or resizing any field shifts every field after
        /// it.
        /// </summary>
        public struct ImageInfo
        {
            public int Sizeof;
            public int Pixel_X;
            public int Pixel_Y;
            public int Res_X;
            public int Res_Y;
            public byte Grauwerte;
            public int Start_Slot;
            public byte Slot;
            public ushort time_year;
            public byte time_month;
            public byte time_day;
            public byte time_h;
            public byte time_m;
            public byte time_s;
            /// <summary>
            /// ByValTStr embeds fixed-length character arrays inline, 32 for SN and 16 for Res,
            /// rather than pointers, so longer values are cut off when marshaled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string SN;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Res;
            public byte Rotation;
            public int Pixelsize;
            public float Scale;
            public ushort MaxPix;
            public ushort AvgPix;
            public byte ParamNr;
            public ushort MaxPixValue;
            public UInt64 ExtensionSize;
        }

        /// <summary>
        /// Slot1 to Slot4 and the LED, transport and RAM flags are single bits. NumImages and
        /// Reserved1 are multi-bit masks, so read them with a bitwise AND rather than HasFlag,
        /// which is true only when every bit of the mask is set.
        /// </summary>
        [Flags]
        public enum VistaStatus : uint
        {
            //status codes returned by Get_status
            NumImages = 0x00FFu,
            Slot1 = 0x0100,
            Slot2 = 0x200,
            Slot3 = 0x0400,
            Slot4 = 0x0800,
            Reserved1 = 0xF000,

            LED1Green = 0x010000,
            LED1Red = 0x020000,
            LED2Green = 0x040000,
            LED2Red = 0x080000,
            LED3Green = 0x100000,
            LED3Red = 0x200000,
            LED4Green = 0x400000,
            LED4Red = 0x800000,

            PrescanAvail = 0x01000000,
            Transport = 0x02000000,
            Activated = 0x04000000,
            DataAvail = 0x08000000,
            Reserved2 = 0x10000000,
            RAMHalfFull = 0x20000000,
            RAMFull = 0x40000000,
            /// <summary>
            /// Error is the top bit, so when Get_Status's int result is cast to this enum, a status
            /// with Error set appears as a negative int before the cast.
            /// </summary>
            Error = 0x80000000
        }

        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Get_Paramcount();

        /// <summary>
        /// The native side writes into the StringBuilder's buffer, so the caller must give it
        /// enough capacity beforehand; Get_ImageName works the same way.
        /// </summary>
        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Get_Paramname(StringBuilder name, int paramNumber);

        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Open_Scanner(int paramNumber);

        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Close_Scanner();

        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Aktivate_Scanner();

        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Run_Beltdrive(byte speed);

        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Deaktivate_Scanner();

        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Get_Status();

        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Set_Prescanmode(int length);

        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Get_Prescanline(IntPtr scanline);

        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Get_ImageName(StringBuilder name);

        /// <summary>
        /// imageInfo is passed by reference, so the native side fills in the caller's struct; name
        /// is marshaled as a native string for the duration of the call.
        /// </summary>
        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Get_ImageInfo(ref ImageInfo imageInfo, string name);

        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Delete_Image(string name);

        /// <summary>
        /// The caller owns and allocates the memory behind image; only the pointer crosses the
        /// boundary.
        /// </summary>
        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Read_DiskImage(IntPtr image, string name);

        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Set_ImageExtraHeader(UInt64 extensionSize, IntPtr extraHeader);

        /// <summary>
        /// Only a raw pointer is passed, so width and height must match the buffer the caller
        /// allocated; Invert_Image has the same requirement.
        /// </summary>
        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Opt_ImageGreyscale(IntPtr image, int width, int height, int limitLow, int limitHigh, int type);

        [DllImport("VistaScan.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Invert_Image(IntPtr image, int width, int height);
    }
}
