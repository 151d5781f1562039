/*
 * Serves a single HTTP request from a local HttpListener and checks that
 * PerformCurrentAutoUpdateCheck reports an update only when the served version is newer than the
 * running one.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Agent.Common;
using Xunit;

namespace Agent.Tests
{
    public class AutoUpdateTests
    {
        /// <summary>
        /// Check For Updates against an update server on this machine: a newer published version
        /// is an update, an older one is not.
        /// </summary>
        [Theory]
        [InlineData("99.0.0.0", true)]
        [InlineData("0.0.0.1", false)]
        public void CheckComparesTheServersVersionWithTheRunningOne(string serverVersion, bool expected)
        {
            // Port 0 lets the system pick a free port, which is read back and released for
            // HttpListener to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add($"http://127.0.0.1:{port}/");
                server.Start();
                var serve = Task.Run(() =>
                {
                    var context = server.GetContext();
                    // Only the path /updates/Version.txt gets the version text; any other path
                    // gets an empty body.
                    var body = Encoding.ASCII.GetBytes(context.Request.Url.AbsolutePath == "/updates/Version.txt" ? serverVersion : string.Empty);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });

                Assert.Equal(expected, AutoUpdate.PerformCurrentAutoUpdateCheck($"http://127.0.0.1:{port}/updates"));
                // The task serves just one request, so finishing shows the check contacted the
                // server.
                Assert.True(serve.Wait(30000), "the update check asked nothing");
            }
        }
    }
}
