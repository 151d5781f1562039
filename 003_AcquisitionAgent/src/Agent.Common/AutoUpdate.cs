using System;
using System.Net;
using System.Reflection;

namespace Agent.Common
{
    /// <summary>
    /// Compares the running version with the one the update server publishes in Version.txt
    /// beside the installer.
    /// </summary>
    public static class AutoUpdate
    {
        public const string VersionFileName = "Version.txt";

        /// <summary>
        /// The version of this core library, which ships with the agent.
        /// </summary>
        public static string CoreVersion => typeof(AutoUpdate).Assembly.GetName().Version.ToString();

        /// <summary>
        /// True when the server's version is newer than the running one.
        /// </summary>
        public static bool PerformCurrentAutoUpdateCheck(string baseUrl)
        {
            using (var webClient = new WebClient())
            {
                var serverVersion = Version.Parse(webClient.DownloadString(baseUrl.TrimEnd('/') + "/" + VersionFileName).Trim());
                return serverVersion > Version.Parse(CoreVersion);
            }
        }
    }
}
