using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Acquisition_Agent.Win32;
using Agent.Common.Models;
using GalneZo.Common;

namespace Acquisition_Agent.Wrappers.NCI
{
    /// <summary>
    /// Drives the KaVo NCI acquisition library (the IAM driver's interface). LoadLibrary loads the
    /// installed library from its path so that the imports below bind to it; Open hands over the
    /// patient and the folders that the library writes images and volumes into; Show opens its
    /// acquisition window. Images lists the files written so far.
    /// </summary>
    public static class NciWrapper
    {
        private const string NciDll = "NCI.dll";

        private static IntPtr _library;
        private static string _imageDirectory;
        private static string _volumeDirectory;

        [DllImport(NciDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int NCI_Open(string patientId, string lastName, string firstName, string birthDate, string gender,
                                           string imageDirectory, string volumeDirectory);

        [DllImport(NciDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int NCI_Show();

        [DllImport(NciDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int NCI_IsCancelled();

        [DllImport(NciDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int NCI_Close();

        /// <summary>True when the NCI library is present at its configured path.</summary>
        public static bool IsNciInstalled()
        {
            return !string.IsNullOrEmpty(AgentSettings.NciLibraryPath) && File.Exists(AgentSettings.NciLibraryPath);
        }

        public static void LoadLibrary(string path)
        {
            if (_library != IntPtr.Zero)
            {
                return;
            }

            _library = Kernel32.LoadLibraryEx(path, IntPtr.Zero, Kernel32.LoadLibraryFlags.LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR | Kernel32.LoadLibraryFlags.LOAD_LIBRARY_SEARCH_DEFAULT_DIRS);
        }

        /// <summary>Returns the library's code: 0 on success.</summary>
        public static int Open(AcquisitionParameters parameters, string imageDirectory, string volumeDirectory)
        {
            _imageDirectory = imageDirectory;
            _volumeDirectory = volumeDirectory;

            string birthDate = parameters.DateOfBirth.HasValue ? parameters.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds().ToString("yyyyMMdd") : string.Empty;

            return NCI_Open(parameters.PreferredPatientId, parameters.LastName, parameters.FirstName, birthDate, parameters.Gender ?? string.Empty,
                            imageDirectory, volumeDirectory);
        }

        public static void Show() => NCI_Show();

        /// <summary>True once the user closed the acquisition window without finishing.</summary>
        public static bool IsCancelled => NCI_IsCancelled() != 0;

        /// <summary>The image and volume files written since Open.</summary>
        public static IEnumerable<string> Images
        {
            get
            {
                return new[] { _imageDirectory, _volumeDirectory }
                    .Where(d => !string.IsNullOrEmpty(d) && Directory.Exists(d))
                    .SelectMany(d => Directory.GetFiles(d))
                    .ToArray();
            }
        }

        public static void Close()
        {
            NCI_Close();
            _imageDirectory = null;
            _volumeDirectory = null;
        }
    }
}
