// Stand-in for the Google Chrome browser: chrome.exe <url>. There is no browser here. It notes
// the address in chrome.txt beside itself and opens the page once (an HTTP GET, as a browser
// loads it; the answer is not shown), then exits. Mono finds it in the current directory.
using System;
using System.IO;
using System.Net;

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

            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "chrome.txt"), args[0] + Environment.NewLine);
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadData(args[0]);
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
