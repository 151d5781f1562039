using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Acquisition_Agent.Win32;
using Agent.Common;
using GalneZo.Common;

namespace Acquisition_Agent.Wrappers.DexisSoftware
{
    /// <summary>
    /// A wrapper class for dexis software.
    /// </summary>
    public static class DexisSoftwareWrapper
    {
        /// <summary>
        /// Opens Dexis with the patient data passed in.
        /// </summary>
        /// <param name="patientId">patient Id</param>
        /// <param name="lastName">patient last name</param>
        /// <param name="firstName">patient first name</param>
        /// <param name="dateOfBirth">patient date of birth</param>
        /// <param name="gender">patient gender</param>
        /// <param name="cancellationToken">cancellationToken</param>
        /// <returns>the opened Dexis process.</returns>
        public static Process OpenDexis(string patientId, string lastName, string firstName, long? dateOfBirth, string gender, CancellationToken cancellationToken)
        {
            // Both the executable and the hand-off file live in the configured Dexis folder, so
            // the file is always written next to DEXIS.exe.
            var dexisPath = Path.Combine(AgentSettings.DexisApplicationPath, "DEXIS.exe");
            var agentPatPath = Path.Combine(AgentSettings.DexisApplicationPath, "AgentPat.txt");
            var isDexis9 = IsDexisNine();
            var dexisPatientId = GetDexisPatientId(patientId);
            // Names are cut to 32 characters before they reach any line of the hand-off file, so
            // the header line and the LN/FN lines always agree.
            lastName = Utility.Truncate(lastName, 32);
            firstName = Utility.Truncate(firstName, 32);
            // A missing birth date gives an empty BD value and an empty birth date in the header
            // line. The format follows the current culture's short date pattern.
            var dobString = dateOfBirth == null ? string.Empty : dateOfBirth.Value.ToDateTimeFromEpochMilliseconds().ToShortDateString();
            var genderString = Utility.Truncate(gender, 1);

            // The file is overwritten on each call, not appended, so only the latest patient is
            // handed off.
            using (var file = new StreamWriter(agentPatPath, false, Encoding.Default))
            {
                file.WriteLine($"{lastName}, {firstName} *{dobString} ({dexisPatientId})");
                file.WriteLine($"PN={dexisPatientId}");
                file.WriteLine($"LN={lastName}");
                file.WriteLine($"FN={firstName}");
                file.WriteLine($"BD={dobString}");
                file.WriteLine($"SX={genderString}");
            }

            // Version 9 or earlier gets the argument without quotes, so a path with spaces is
            // first turned into its short 8.3 form.
            if (isDexis9 && agentPatPath.Contains(" "))
            {
                var sb = new StringBuilder(256);
                Kernel32.GetShortPathName(agentPatPath, sb, sb.Capacity);
                agentPatPath = sb.ToString();
            }

            // The leading "@" marks the argument as a file for Dexis to read. Only newer versions
            // get the path in quotes.
            var dexisArguments = isDexis9 ? "@" + agentPatPath : $"@\"{agentPatPath}\"";
            var dexis = Process.Start(dexisPath, dexisArguments);
            if (dexis != null)
            {
                // This polls every 100 ms until the main window exists, then brings it to the
                // front. The loop also stops if the process exits or cancellation is requested.
                while (!dexis.HasExited && !cancellationToken.IsCancellationRequested)
                {
                    // Dexis can exit between the check above and this wait (a second DEXIS.exe hands
                    // the patient to the running one and ends), which ends the loop like an exit.
                    try
                    {
                        dexis.WaitForInputIdle(100);
                    }
                    catch (InvalidOperationException) when (dexis.HasExited)
                    {
                        break;
                    }
                    dexis.Refresh();
                    if (dexis.MainWindowHandle == IntPtr.Zero)
                    {
                        continue;
                    }

                    User32.SetForegroundWindowEx(dexis.MainWindowHandle);
                    break;
                }
            }

            return dexis;
        }

        /// <summary>
        /// Gets whether Dexis is version 9 (or earlier).
        /// </summary>
        /// <returns>TRUE when Dexis is version 9 (or earlier); otherwise, FALSE</returns>
        public static bool IsDexisNine()
        {
            // This reads the file version of DEXIS.exe, so it throws if the executable is missing
            // from the configured folder.
            return FileVersionInfo.GetVersionInfo(Path.Combine(AgentSettings.DexisApplicationPath, "DEXIS.exe")).FileMajorPart <= 9;
        }

        /// <summary>
        /// Gets the patient ID where it must be properly formatted to requirements
        /// </summary>
        /// <param name="patientId">the patient ID to format</param>
        /// <returns>a formatted patient ID</returns>
        public static string GetDexisPatientId(string patientId)
        {
            var dexisPatientId = patientId;
            // A numeric ID is padded to seven digits and given the DA prefix. For example 42
            // becomes DA0000042, and 123456789 keeps its last seven digits, becoming DA3456789.
            if (long.TryParse(patientId, out var idAsNumber))
            {
                dexisPatientId = idAsNumber.ToString("D7", CultureInfo.InvariantCulture);
                // "D7" sets a minimum width only, so longer numbers still need this cut.
                if (dexisPatientId.Length > 7)
                {
                    dexisPatientId = dexisPatientId.Substring(dexisPatientId.Length - 7);
                }

                dexisPatientId = $"DA{dexisPatientId}";
            }
            else if (dexisPatientId.Length > 12)
            {
                dexisPatientId = dexisPatientId.Substring(0, 12);
            }

            return dexisPatientId;
        }

        /// <summary>
        /// Get the FDI tooth numbers.
        /// </summary>
        /// <param name="dexisTeeth">the DEXIS tooth number</param>
        /// <returns>the FDI tooth numbers</returns>
        public static int[] GetToothNumbers(int dexisTeeth)
        {
            // Zero means no tooth, so an empty array is returned.
            if (dexisTeeth == 0)
            {
                return new int[] { };
            }

            // The value 99 itself falls through to the two-tooth branch and gives { 99, 0 }.
            if (dexisTeeth < 99)
            {
                return new[] { dexisTeeth };
            }

            // An acquisition can have two teeth: e.g. 810 to represent teeth 8 and 10
            return new[] { (dexisTeeth % 100), (dexisTeeth / 100) };
        }
    }
}
