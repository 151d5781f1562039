using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// A sample static Service class you can use to abstract the 
    /// mechanism for navigation between pages
    /// </summary>
    public static class Service
    {
        //used to fire a service message that can be handled by all pages
        public delegate void ServiceMessageHandler(object sender, ServiceMessageArgs args);

        // Sample page handle - panel arrow images for stacked-page mode
        public static Bitmap PanelArrowLeft = null;
        public static Bitmap PanelArrowLeftPressed = null;
        public static Bitmap PanelArrowRight = null;
        public static Bitmap PanelArrowRightPressed = null;

        // Added for 1.2 to avoid the "async operation across threads" issues
        private static ServiceMessageHandler serviceMessage;

        /// <summary>
        /// Custom accessors swap the shared delegate with a compare-and-swap loop, so pages
        /// subscribing or unsubscribing from different threads never lose each other's handler
        /// without taking a lock.
        /// </summary>
        public static event ServiceMessageHandler ServiceMessageReceived
        {
            add
            {
                ServiceMessageHandler prevHandler;
                ServiceMessageHandler currHandler = serviceMessage;

                do
                {
                    prevHandler = currHandler;
                    ServiceMessageHandler newHandler = (ServiceMessageHandler)Delegate.Combine(prevHandler, value);
                    // If another thread changed serviceMessage since it was read, the swap fails,
                    // currHandler gets the newer value and the combine is retried on it.
                    currHandler = System.Threading.Interlocked.CompareExchange<ServiceMessageHandler>(ref serviceMessage, newHandler, prevHandler);
                } while (currHandler != prevHandler);
            }
            remove
            {
                ServiceMessageHandler prevHandler;
                ServiceMessageHandler currHandler = serviceMessage;

                do
                {
                    prevHandler = currHandler;
                    // Removing a handler that was never added leaves the delegate unchanged, so
                    // the swap still succeeds and the loop ends.
                    ServiceMessageHandler newHandler = (ServiceMessageHandler)Delegate.Remove(prevHandler, value);
                    currHandler = System.Threading.Interlocked.CompareExchange<ServiceMessageHandler>(ref serviceMessage, newHandler, prevHandler);
                } while (currHandler != prevHandler);
            }
        }

        public static Control[] Pages { get; set; }

        public static Control CurrentPage { get; set; }


        /// <summary>
        /// Get the current page as an IServiceScreen interface
        /// </summary>
        public static IServiceScreen CurrentScreen
        {
            // Throws InvalidCastException when the current page does not implement IServiceScreen;
            // a null CurrentPage yields null.
            get { return (IServiceScreen)CurrentPage; }
        }


        /// <summary>
        /// a page has issued a service message, fire all pages so whatever page is 
        /// expecting it will get it, Pans call this
        /// </summary>
        /// <param name="args"></param>
        public static void FireServiceMessage(object sender, ServiceMessageArgs args)
        {
            // Added with V1.2 because of the occasional null serviceMessage delegate
            ServiceMessageHandler handler = serviceMessage;
            if (handler != null)
                handler(sender, args);
        }

        /// <summary>
        /// Blast all the pages by disposing them, setting them to null, resetting pointers
        /// </summary>
        public static void ClearAllPages()
        {
            // Cleared before the pages are disposed so CurrentPage never refers to a disposed
            // control.
            Service.CurrentPage = null;

            if (Service.Pages != null)
            {
                foreach (Control c in Service.Pages)
                {
                    // Hidden before disposal so the page is taken off screen before its handle is
                    // destroyed.
                    c.Visible = false;
                    c.Dispose();
                }
                // Both the array slots and the property are cleared, so another holder of the old
                // array finds no disposed controls in it.
                Array.Clear(Service.Pages, 0, Service.Pages.Length);
                Service.Pages = null;
            }
        }

        /// <summary>
        /// Set the pages array to a one element array with the page control given in it 
        /// and set the current page
        /// </summary>
        /// <param name="pageControl"></param>
        public static void SetPagesTo(Control pageControl)
        {
            // A null control leaves the existing pages and current page untouched; old pages are
            // not disposed here, so call ClearAllPages first to release them.
            if (pageControl != null)
            {
                Service.Pages = new Control[1];
                Service.Pages[0] = pageControl;
                Service.CurrentPage = pageControl;
            }
        }
    }
}
