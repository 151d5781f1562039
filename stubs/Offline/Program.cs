// Stand-in for the imaging product's offline web application, Offline/Offline.exe beside the
// Acquisition Agent, which its tray item "Start Offline Mode" starts and then opens in the browser
// at https://localhost:8855. It serves that address over HTTPS with Mono's HttpListener, prints
// "Application started." once it listens, as the application does, and answers every page with
// the offline page titled "Imaging Offline"; it runs until it is stopped. Mono's HttpListener
// takes the certificate of port 8855 from 8855.cer and 8855.pvk in ~/.config/.mono/httplistener;
// when they are missing, a self-signed one for localhost is made there with Mono's makecert.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using static StandIns.Shared.LoopbackService;

namespace Offline
{
    internal static class Program
    {
        private const string Page = "<!DOCTYPE html><html><head><title>Imaging Offline</title></head><body><h1>Imaging Offline</h1></body></html>";

        private static void Main()
        {
            var certificates = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
            var key = Path.Combine(certificates, "8855.pvk");
            Directory.CreateDirectory(certificates);
            while (!File.Exists(Path.Combine(certificates, "8855.cer")) || !IsUsable(key))
            {
                // makecert makes a new key where there is none. Its few lines of output are kept
                // from the agent, which reads this program's.
                File.Delete(key);
                using (var makecert = Process.Start(new ProcessStartInfo("makecert", $"-r -n CN=localhost -sv \"{key}\" \"{certificates}/8855.cer\"")
                    { RedirectStandardOutput = true, UseShellExecute = false }))
                {
                    makecert.WaitForExit();
                }
            }

            Run("https://localhost:8855/", context => Send(context, 200, "text/html", Page), () => Console.WriteLine("Application started."));
        }

        /// <summary>
        /// Mono hands the key to its TLS library in a form that the library refuses when one of the
        /// key's private numbers starts with a zero byte (about one key in a hundred); the server
        /// then closes every connection. The key file is a 24-byte header and the key blob.
        /// </summary>
        private static bool IsUsable(string key)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportCspBlob(File.ReadAllBytes(key).Skip(24).ToArray());
                var numbers = rsa.ExportParameters(true);
                return new[] { numbers.D, numbers.DP, numbers.DQ, numbers.InverseQ }.All(number => number[0] != 0);
            }
        }
    }
}
