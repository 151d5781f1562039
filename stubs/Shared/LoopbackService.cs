// Shared code of the stand-ins (stubs/): the HTTP service on this machine that the web-service
// stand-ins (Shadewave, DtxStudioBridge, DSCore, ITero, IDixelService, EzBridge, Offline) run, and its answers.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace StandIns.Shared
{
    internal static class LoopbackService
    {
        public static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        /// <summary>Listens on the address, calls started once it listens, and answers each request on a pool thread; never returns.</summary>
        public static void Run(string address, Action<HttpListenerContext> answer, Action started = null)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(address.TrimEnd('/') + "/");
            listener.Start();
            started?.Invoke();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => answer(context));
            }
        }

        /// <summary>A long poll: asks for the answer under the lock every 100 ms for up to 20 seconds; null when there is none by then.</summary>
        public static object LongPoll(object gate, Func<object> answer)
        {
            DateTime until = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < until)
            {
                lock (gate)
                {
                    object found = answer();
                    if (found != null)
                    {
                        return found;
                    }
                }

                Thread.Sleep(100);
            }

            return null;
        }

        /// <summary>The request's path below the service's own path (root), split and unescaped.</summary>
        public static string[] Parts(HttpListenerContext context, string root)
        {
            return context.Request.Url.AbsolutePath.Trim('/').Substring(root.Length).Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        }

        /// <summary>Answers 500 with the exception's message, unless the response is gone already.</summary>
        public static void SendError(HttpListenerContext context, Exception exception)
        {
            try
            {
                Send(context, 500, "text/plain", exception.Message);
            }
            catch (ObjectDisposedException)
            {
                // The listener has answered already.
            }
        }

        public static void SendJson(HttpListenerContext context, object answer)
        {
            Send(context, 200, "application/json", Json.Serialize(answer));
        }

        public static void Send(HttpListenerContext context, int status, string type, string text)
        {
            Send(context, status, type, Encoding.UTF8.GetBytes(text));
        }

        public static void Send(HttpListenerContext context, int status, string type, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
