/*
 * Drives Carestream imaging software through the native CarestreamWrapper.dll: it starts the
 * software if needed, sends the current patient, requests an acquisition of a given category,
 * opens files and stops the software. Each public entry point that calls a TW function first
 * checks whether it is on the main form's UI thread and, if not, re-invokes itself there, so those
 * native calls run on that thread. The file also holds helpers for the patient folder path and
 * tooth numbers. Its enums and structs are exchanged with the DLL by numeric value and field
 * order.
 */
using GalneZo.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Acquisition_Agent.Wrappers.Carestream
{
    public static class CarestreamWrapper
    {
        /// <summary>
        /// Return codes map to E_TI_ERROR by numeric value, and the callers below accept only
        /// TI_SUCCESS.
        /// </summary>
        [DllImport("CarestreamWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern E_TI_ERROR TWStart();

        [DllImport("CarestreamWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void TWStop();

        [DllImport("CarestreamWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool TWGetRunningState();

        [DllImport("CarestreamWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void TWRestore();

        [DllImport("CarestreamWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void TWMinimize();

        [DllImport("CarestreamWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern E_TI_ERROR TWSendPatient(string lastName, string middleName, string firstName, string sex, string birthDate, string directory, string id, [MarshalAs(UnmanagedType.I1)] bool restore);

        [DllImport("CarestreamWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern E_TI_ERROR TWOpenFile(string fileName);

        [DllImport("CarestreamWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern E_TI_ERROR TWAcquire(E_TI_IMG acqType);

        /// <summary>
        /// RALoadImage and RAConvertToHGlobal are public and called directly, without the UI-thread
        /// redirect the TW wrappers use.
        /// </summary>
        [DllImport("CarestreamWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RALoadImage(string filePath, ref ImageInfo imageInfo);

        [DllImport("CarestreamWrapper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr RAConvertToHGlobal(string filePath, E_SUBFILETYPE bufferTypeDesired);

        /// <summary>
        /// Starts the viewer if it is not running and sends the patient with an empty middle name
        /// and restore set to true. Example: id "42" is sent as "0000042", while a non-numeric id
        /// is sent as given. Any non-success code throws.
        /// </summary>
        public static void StartAndSendPatient(string patientId, string firstName, string lastName, long? dateOfBirth, string gender)
        {
            if (Program.MainForm.InvokeRequired)
            {
                // Invoke blocks until the UI thread finishes, and an exception thrown there is
                // rethrown to this caller.
                Program.MainForm.Invoke(new Action<string, string, string, long?, string>(StartAndSendPatient), patientId, firstName, lastName, dateOfBirth, gender);
                return;
            }

            // Computed before any native call, so a missing patients path or an empty last name
            // fails before the viewer is touched.
            string patientDir = GetPatientDirectory(patientId, lastName);

            if (!TWGetRunningState())
            {
                var ret = TWStart();

                if (ret != E_TI_ERROR.TI_SUCCESS)
                {
                    throw new Exception($"TWStart returned: {ret}");
                }
            }

            var patientIdString = patientId;
            // Numeric ids are zero-padded to at least seven digits; a longer number keeps all its
            // digits.
            if (long.TryParse(patientId, out long result))
            {
                patientIdString = result.ToString("D7", CultureInfo.InvariantCulture);
            }

            // The date of birth is in epoch milliseconds. Null sends an empty string; otherwise
            // the date is sent in yyyyMMdd form.
            var birthDateString = dateOfBirth == null ? string.Empty : ((long)dateOfBirth).ToDateTimeFromEpochMilliseconds().ToString("yyyyMMdd");

            var ret2 = TWSendPatient(lastName, string.Empty, firstName, GenderToSex(gender), birthDateString, patientDir, patientIdString, true);

            if (ret2 != E_TI_ERROR.TI_SUCCESS)
            {
                throw new Exception($"TWSendPatient returned: {ret2}");
            }
        }

        /// <summary>
        /// Maps the category name to an acquisition type and asks the viewer to acquire. An unknown
        /// name throws ArgumentException before any native call.
        /// </summary>
        public static void Acquire(string category)
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action<string>(Acquire), category);
                return;
            }

            var ret = TWAcquire(RequestToAcqType(category));

            if (ret != E_TI_ERROR.TI_SUCCESS)
            {
                throw new Exception($"TWAcquire returned: {ret}");
            }
        }

        public static void OpenFile(string file)
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action<string>(OpenFile), file);
                return;
            }
            
            var ret = TWOpenFile(file);

            if (ret != E_TI_ERROR.TI_SUCCESS)
            {
                throw new Exception($"TWOpenFile returned: {ret}");
            }
        }

        public static void Stop()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action(Stop));
                return;
            }

            TWStop();
        }

        /// <summary>
        /// The result comes back through Invoke as an object and is unboxed to bool.
        /// </summary>
        public static bool GetRunningState()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (bool)Program.MainForm.Invoke(new Func<bool>(GetRunningState));
            }

            return TWGetRunningState();
        }

        /// <summary>
        /// Builds &lt;patients path&gt;\&lt;initial&gt;.rvg\&lt;initial&gt;&lt;id&gt;. Example:
        /// last name "Smith" and id "42" give ...\S.rvg\S0000042, and id "AB1" gives
        /// ...\S.rvg\SAB1. The patients path must be configured, and the last name must be
        /// non-empty because its first character is read.
        /// </summary>
        public static string GetPatientDirectory(string patientId, string lastName)
        {
            string patientsPath = AgentSettings.CarestreamPatientsPath;

            if (string.IsNullOrEmpty(patientsPath))
            {
                throw new Exception("Patient path has not been configured.");
            }

            var patientIdString = $"{lastName[0]}{patientId}";
            if (long.TryParse(patientId, out long result))
            {
                patientIdString = $"{lastName[0]}{result.ToString("D7", CultureInfo.InvariantCulture)}";
            }

            return Path.Combine(patientsPath, $"{lastName[0]}.rvg", patientIdString);
        }

        /// <summary>
        /// Skips null or empty entries and passes each other entry to ToothUtility.UsaToFdi. A
        /// numeric entry is parsed and printed again first, so "08" is passed on as "8".
        /// </summary>
        public static int[] TeethNumberToArray(ToothNumber[] teethNumber)
        {
            var teethNumberList = new List<int>();

            foreach (ToothNumber toothNumber in teethNumber)
            {
                if (!string.IsNullOrEmpty(toothNumber))
                {
                    if (int.TryParse(toothNumber, out int result))
                    {
                        teethNumberList.Add(GalneZo.Common.ToothUtility.UsaToFdi(result.ToString(CultureInfo.InvariantCulture)));
                        continue;
                    }

                    teethNumberList.Add(GalneZo.Common.ToothUtility.UsaToFdi(toothNumber));
                }
            }

            return teethNumberList.ToArray();
        }

        /// <summary>
        /// Exact, case-sensitive match; null or any other value becomes O.
        /// </summary>
        private static string GenderToSex(string gender)
        {
            switch (gender)
            {
                case "Male":
                    return "M";
                case "Female":
                    return "F";
                default:
                    return "O";
            }
        }

        /// <summary>
        /// Maps only six categories, so the other E_TI_IMG values are never produced here.
        /// </summary>
        private static E_TI_IMG RequestToAcqType(string request)
        {
            switch (request)
            {
                case "DigitalSensor":
                    return E_TI_IMG.TI_RVG;
                case "Panoramic":
                    return E_TI_IMG.TI_PANO;
                case "Cephalometric":
                    return E_TI_IMG.TI_CEPH;
                case "IntraoralCamera":
                    return E_TI_IMG.TI_STV;
                case "ThreeDeeModel":
                    return E_TI_IMG.TI_MODEL;
                case "ThreeDeeVolume":
                    return E_TI_IMG.TI_3DIO;
                default:
                    throw new ArgumentException("Unrecognized category: " + request);
            }
        }

        /// <summary>
        /// Marshaled inline as a fixed three-character string, while the implicit conversions let
        /// C# code treat it as a plain string.
        /// </summary>
        public struct ToothNumber
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            private string Value;

            public static implicit operator string(ToothNumber source)
            {
                return source.Value;
            }

            public static implicit operator ToothNumber(string source)
            {
                return new ToothNumber { Value = source };
            }
        }

        // wrapper enums

        public enum E_SUBFILETYPE
        {
            SUBFILE_UNKNOWN,
            SUBFILE_FULL,
            SUBFILE_REDUCED,
            SUBFILE_BOTH,
            SUBFILE_NONE
        }

        /// <summary>
        /// Values are positional from 0, so TI_SUCCESS is 0; inserting or reordering members
        /// changes the codes read from the DLL.
        /// </summary>
        public enum E_TI_ERROR
        {
            TI_SUCCESS,
            TI_NOT_RUNNING,
            TI_NOT_CREATED,
            TI_SYNC_ERROR,
            TI_NO_PATIENT,
            TI_REQUIRED_DATA,
            TI_WRONG_VALUE,
            TI_ACQ_ERROR,
            TI_FILE_NOT_FOUND,
            TI_ERROR,
            TI_UNSUPPORTED,
            TI_ALREADY_RUNNING
        }

        /// <summary>
        /// Values are positional from 0, and that number is what TWAcquire receives.
        /// </summary>
        public enum E_TI_IMG
        {
            TI_RVG,
            TI_PANO,
            TI_CEPH,
            TI_STV,
            TI_SC,
            TI_DC,
            TI_FMS,
            TI_CTW,
            TI_DX,
            TI_IO,
            TI_VL,
            TI_CR,
            TI_CRIO,
            TI_CRPANO,
            TI_CRCEPH,
            TI_VOLUME,
            TI_SUPERIMPOSITION,
            TI_STV_K1000,
            TI_STV_K1500,
            TI_STV_K1200_K1600,
            TI_MODEL,
            TI_3DIO
        }

        // rad api structs and enums

        public struct ImageInfo
        {
            /// <summary>
            /// The field order and the fixed sizes below set the marshaled layout passed to
            /// RALoadImage by ref.
            /// </summary>
            public E_IMAGE_TYPE eImageType;
            /// <summary>
            /// Holds exactly six tooth numbers inline; TeethNumberToArray turns them into ints and
            /// skips empty ones.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public ToothNumber[] wcTeethNumber;
            public E_ANAT_IOEO eAnatIOEO;
            public E_ANAT_REGION eAnatRegion;
            /// <summary>
            /// The fixed buffers of 9 and 17 characters include the terminator, so the longest
            /// strings they hold are 8 and 16 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string wcDate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
            public string wcTime;
            [MarshalAs(UnmanagedType.I1)]
            public bool bColor;
        }

        public enum E_ANAT_IOEO
        {
            IOEO_UNKNOWN,
            IOEO_INTRAORAL,
            IOEO_EXTRAORA
        }

        public enum E_ANAT_REGION
        {
            REGION_UNKNOWN,
            REGION_MAXILAMANDIBLE,
            REGION_MAXILA,
            REGION_MANDIBLE,
            REGION_TMJ,
            REGION_SINUS,
            REGION_SKULL,
            REGION_HAND,
            REGION_JAW,
            REGION_HEAD
        }

        public enum E_IMAGE_TYPE
        {
            IMAGE_NONE,
            IMAGE_RVG,
            IMAGE_STV,
            IMAGE_PANO,
            IMAGE_SCANBW,
            IMAGE_SCANCOL,
            IMAGE_CEPH,
            IMAGE_DX,
            IMAGE_IO,
            IMAGE_VL,
            IMAGE_SC,
            IMAGE_FMS,
            IMAGE_CTW,
            IMAGE_CR,
            IMAGE_CRIO,
            IMAGE_CRPANO,
            IMAGE_CRCEPH,
            IMAGE_3D,
            IMAGE_SUPERIMPOSITION,
            IMAGE_DICOM,
            IMAGE_MODEL,
            IMAGE_3DIO,
            IMAGE_RESTORATION,
            IMAGE_JPEG
        }
    }
}
