using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Acquisition_Agent.Wrappers.Planmeca
{
    /// <summary>
    /// The Planmeca Romexis patient and image bridge (Dx* calls). Every call returns a code: 0 is
    /// success, 1 cancelled by the user, 3 patient not found, 9 Romexis busy, 14 image still being
    /// saved; CheckPmBridgeReturn turns any other non-zero code into an exception.
    /// </summary>
    public static class PmBridge
    {
        private const string PmBridgeDll = "PmBridge.dll";

        /// <summary>Filled by DxSelectPatient_Ext: how many images the selected patient has.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ImageCount
        {
            public short nImageCount;
            public short nNewImageCount;
        }

        [DllImport(PmBridgeDll, CallingConvention = CallingConvention.StdCall)]
        public static extern short DxStart();

        [DllImport(PmBridgeDll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern short DxSelectPatient_Ext(string patientId, ref ImageCount imageCount);

        [DllImport(PmBridgeDll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern short DxInsertPatientW(byte[] patientId, string lastName, string firstName, byte[] birthDate, string socialSecurityNumber);

        [DllImport(PmBridgeDll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern short DxUpdatePatientW(byte[] patientId, string lastName, string firstName, byte[] birthDate, string socialSecurityNumber);

        /// <summary>
        /// Fills 20 ints of image information (index 1 the image type, index 10 the image id) and
        /// 33 shorts of tooth mask (index 1-32 set for each universal tooth number shown).
        /// </summary>
        [DllImport(PmBridgeDll, CallingConvention = CallingConvention.StdCall)]
        public static extern short DxInquireImage(short imageIndex, ref int imageInfo, ref short teethMask);

        [DllImport(PmBridgeDll, CallingConvention = CallingConvention.StdCall)]
        public static extern short DxSetWindowPlacement(short placement);

        [DllImport(PmBridgeDll, CallingConvention = CallingConvention.StdCall)]
        public static extern short DxSelectRmxModule(short module);

        [DllImport(PmBridgeDll, CallingConvention = CallingConvention.StdCall)]
        public static extern short DxGetOverviewImageByID(int imageId, short format, byte[] fileName);

        [DllImport(PmBridgeDll, CallingConvention = CallingConvention.StdCall)]
        public static extern short DxGetImageByID(int imageId, short processed, short annotations, short format, byte[] fileName);

        [DllImport(PmBridgeDll, CallingConvention = CallingConvention.StdCall)]
        public static extern short DxOpenImage(int imageIndex, int imageId);

        public static void CheckPmBridgeReturn(string function, short returnCode)
        {
            if (returnCode != 0)
            {
                throw new Exception($"Romexis bridge call {function} failed with code {returnCode}.");
            }
        }

        /// <summary>Universal tooth numbers (1-32) whose mask entry is set.</summary>
        public static int[] DxToothMaskToToothNumbers(short[] teethMask)
        {
            var toothNumbers = new List<int>();
            for (int tooth = 1; tooth < teethMask.Length && tooth <= 32; tooth++)
            {
                if (teethMask[tooth] != 0)
                {
                    toothNumbers.Add(tooth);
                }
            }

            return toothNumbers.ToArray();
        }
    }
}
