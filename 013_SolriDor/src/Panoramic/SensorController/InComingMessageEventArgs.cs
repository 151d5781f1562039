/*
 * Carries a response message to event handlers and releases it through the dispose pattern; each
 * constructor gives the arguments their own SC_ResponseMessage instance.
 */
using System;

namespace SolriDor.Panoramic.SensorController
{
    /// <summary>
    /// SensorController读写数据包的参数类
    /// </summary>
    public class InComingMessageEventArgs : System.EventArgs, IDisposable
    {
        private bool disposed = false;
        public SC_ResponseMessage rspMsg; //响应消息
        public InComingMessageEventArgs()
        {
            rspMsg = new SC_ResponseMessage();
        }
        public InComingMessageEventArgs(string msgId, string cmd, int len)
        {
            rspMsg = new SC_ResponseMessage(msgId, cmd, len);
        }
        public InComingMessageEventArgs(SC_ResponseMessage rspMsg)
        {
            // Builds a new message from the one passed in, so disposing these arguments disposes
            // that new object rather than the caller's.
            this.rspMsg = new SC_ResponseMessage(rspMsg);
        }
        ~InComingMessageEventArgs()
        {
            Dispose(false);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The disposed flag limits this to one call, even if both Dispose and the
                // finalizer run.
                rspMsg.Dispose();
            }
            disposed = true;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
