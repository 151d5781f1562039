/*
 * Runs one Owandy PanOw3D acquisition through static state shared between calls, so the order
 * matters. AcquireImageOrVolume runs the device; GetImageOrVolume fills the public ImageInfo;
 * SaveVolume passes that same ImageInfo, with DICOM patient and study fields, and remembers its
 * folder; FinishLastAcquisition hands that remembered folder back to the library.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Agent.Common.Models;
using GalneZo.Common;

namespace Acquisition_Agent.Wrappers.Owandy
{
    /// <summary>
    /// One Owandy 2D/3D acquisition over PanOw3D: AcquireImageOrVolume runs the device's
    /// acquisition, GetImageOrVolume reads what it produced into ImageInfo, SaveVolume writes the
    /// volume as DICOM into a folder, and FinishLastAcquisition ends the session.
    /// </summary>
    public static class OwandyWrapper
    {
        private const int BitsPerPixel2D = 16;
        private const int BitsPerPixel3D = 16;

        /// <summary>
        /// Filled by GetImageOrVolume and read by SaveVolume; being static, it holds one
        /// acquisition at a time.
        /// </summary>
        public static OwandyLib.IMaxImageInfo ImageInfo;

        /// <summary>
        /// Empty until SaveVolume runs; FinishLastAcquisition passes whichever folder was saved
        /// last.
        /// </summary>
        private static string _lastFolder = string.Empty;

        public static bool AcquireImageOrVolume()
        {
            return OwandyLib.PanOw3D_AcquireImageOrVolume(IntPtr.Zero, BitsPerPixel2D, BitsPerPixel3D);
        }

        public static bool GetImageOrVolume()
        {
            // A fresh struct on each call, with dwSize set to its marshalled size before the
            // library fills it by reference.
            ImageInfo = new OwandyLib.IMaxImageInfo { dwSize = (uint)Marshal.SizeOf(typeof(OwandyLib.IMaxImageInfo)) };
            return OwandyLib.PanOw3D_GetImageOrVolume(ref ImageInfo);
        }

        public static bool SaveVolume(string folder, AcquisitionParameters parameters)
        {
            // CreateDirectory does nothing if the folder already exists, so repeated saves into
            // one folder work.
            Directory.CreateDirectory(folder);
            _lastFolder = folder;

            var now = DateTime.Now;
            // Example: Gender "female" gives Sex "F", "Male" gives "M", "x" or none gives "O". The
            // file name is the first 8 hex digits of a new GUID in upper case, and the four UIDs
            // are drawn separately, so each save gets a new study and series.
            var volumeDicomInfo = new OwandyLib.VolumeDicomInfo
            {
                Size = (uint)Marshal.SizeOf(typeof(OwandyLib.VolumeDicomInfo)),
                Folder = folder,
                FileName = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant(),
                PatientName = $"{parameters.LastName}^{parameters.FirstName}",
                PatientID = parameters.PreferredPatientId,
                BirthDate = parameters.DateOfBirth.HasValue ? parameters.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds().ToString("yyyyMMdd") : string.Empty,
                Sex = string.IsNullOrEmpty(parameters.Gender) ? "O" : parameters.Gender.Substring(0, 1).ToUpperInvariant() == "F" ? "F" : parameters.Gender.Substring(0, 1).ToUpperInvariant() == "M" ? "M" : "O",
                MediaStorageSOPInstanceUID = NewUid(),
                StudyInstanceUID = NewUid(),
                SeriesInstanceUID = NewUid(),
                StudyID = "1",
                FrameOfReferenceUID = NewUid(),
                AccessionNumber = string.Empty,
                InstitutionName = string.Empty,
                InstitutionAddress = string.Empty,
                ReferringPhysiciansName = string.Empty,
                AcquisitionDate = now.ToString("yyyyMMdd"),
                AcquisitionTime = now.ToString("HHmmss"),
                rsrv = new IntPtr[110]
            };

            return OwandyLib.PanOw3D_SaveVolume(ref volumeDicomInfo, ref ImageInfo);
        }

        public static bool FinishLastAcquisition()
        {
            return OwandyLib.PanOw3D_FinishLastAcquisition(_lastFolder);
        }

        /// <summary>A random DICOM UID under the UUID-derived root 2.25.</summary>
        private static string NewUid()
        {
            byte[] bytes = Guid.NewGuid().ToByteArray();
            // The first 64 bits get their top bit set, so that part never starts with zero; the
            // second part is the remainder modulo 10^19, padded to 19 digits. The result is
            // "2.25." plus 38 or 39 digits, within DICOM's 64-character UID limit.
            return $"2.25.{BitConverter.ToUInt64(bytes, 0) | 1UL << 63}{BitConverter.ToUInt64(bytes, 8) % 10000000000000000000UL:D19}";
        }
    }
}
