// Stand-in for the Google Chrome browser: chrome.exe <url>. There is no browser here. It notes
// the address in chrome.txt beside itself and opens the page once (an HTTP GET, as a browser
// loads it; the answer is not shown, its title is noted as the window's), then exits. It trusts
// the certificate of a page on this machine, as a browser trusts the local development
// certificate. Mono finds it in the current directory.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text.RegularExpressions;

namespace Chrome
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                return 1;
            }

            var notes = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "chrome.txt");
            File.AppendAllText(notes, args[0] + Environment.NewLine);
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || ((WebRequest)sender).RequestUri.IsLoopback;
            try
            {
                using (var client = new WebClient())
                {
                    var page = client.DownloadString(args[0]);
                    File.AppendAllText(notes, "Title: " + Regex.Match(page, "<title>(.*?)</title>", RegexOptions.IgnoreCase).Groups[1].Value + Environment.NewLine);
                }
            }
            catch (Exception exception) when (exception is WebException || exception is ArgumentException || exception is UriFormatException)
            {
                Console.Error.WriteLine(exception.Message);
                return 2;
            }

            return 0;
        }
    }
}
