/*
 * Wraps a Product500ResponseMessage as incoming-message event data. It can be built empty, from a
 * message id, command and length, or as a new message constructed from an existing one. Dispose()
 * and the finalizer both dispose that message once, and only Dispose() also logs and suppresses
 * finalization.
 */
using System;

namespace SolriDor.Product500
{
    /// <summary>
    /// Summary description for InComingMessageEventArgs.
    /// </summary>
    public class InComingMessageEventArgs : SolriDor.Panoramic.SensorController.InComingMessageEventArgs, IDisposable
    {
        private bool disposed = false;

        /// <summary>
        /// The new modifier hides the base class field, so code that holds this object as the base
        /// type reads the base field, not this one.
        /// </summary>
        public new Product500ResponseMessage rspMsg;

        public InComingMessageEventArgs()
        {
            rspMsg = new Product500ResponseMessage();
        }

        public InComingMessageEventArgs(string msgId, string cmd, int len)
        {
            rspMsg = new Product500ResponseMessage(msgId, cmd, len);
        }

        public InComingMessageEventArgs(Product500ResponseMessage rspMsg)
        {
            // Stores a newly constructed message rather than the argument object, so Dispose()
            // here disposes that new object, not the caller's.
            this.rspMsg = new Product500ResponseMessage(rspMsg);
        }

        ~InComingMessageEventArgs()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose(bool disposing)
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
		    if (!disposed)
            {
                if(disposing)
				{
                    Console.WriteLine("InComingMessageEventArgs: Dispose to release managed resource.");		
                }

                rspMsg.Dispose();
			}
			disposed = true;
        }

        /// <summary>
        /// Dispose() calls Dispose(true)
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
