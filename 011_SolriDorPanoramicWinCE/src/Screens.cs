/*
 * Keeps the current and previous panel screen in shared static state and notifies subscribers when
 * the screen changes. Setting CurrentScreen to a different value moves the old value into
 * PreviousScreen and then raises PanScreenChanged with a null sender and a PanScreenMessageArgs
 * carrying the new screen. SendPanelChange separately sends the current screen name to the control
 * module as "CurrentScreen=<name>"; the setter does not call it. Both fields start at
 * AcquisitionScreen.
 */
using System;
using SolriDor.Panoramic.ControlModuleManager;

namespace SolriDor.Panoramic.WinCE
{
    public static class Screens
    {
        private static PanScreenMessageHandler panScreenChanged;

        private static PanScreens previousScreen = PanScreens.AcquisitionScreen;
        private static PanScreens currentScreen = PanScreens.AcquisitionScreen;

        public static PanScreens PreviousScreen
        {
            get { return previousScreen; }
            // Setting this directly raises no event, and the next real screen change overwrites
            // it.
            set { previousScreen = value; }
        }

        /// <summary>
        /// Event to notify when Screens change on Base Station
        /// </summary>
        public static event PanScreenMessageHandler PanScreenChanged
        {
            add
            {
                // Adds the handler without a lock: it combines onto a snapshot and retries if
                // another thread replaced the field before CompareExchange, so concurrent adds
                // keep every handler.
                PanScreenMessageHandler local = panScreenChanged;
                PanScreenMessageHandler comparand;
                do
                {
                    comparand = local;
                    PanScreenMessageHandler value2 = (PanScreenMessageHandler)Delegate.Combine(comparand, value);
                    local = System.Threading.Interlocked.CompareExchange<PanScreenMessageHandler>(ref panScreenChanged, value2, comparand);
                } while (local != comparand);
            }
            remove
            {
                // Removes the handler with the same retry loop; removing a handler that was never
                // added leaves the list unchanged.
                PanScreenMessageHandler local = panScreenChanged;
                PanScreenMessageHandler comparand;
                do
                {
                    comparand = local;
                    PanScreenMessageHandler value2 = (PanScreenMessageHandler)Delegate.Remove(comparand, value);
                    local = System.Threading.Interlocked.CompareExchange<PanScreenMessageHandler>(ref panScreenChanged, value2, comparand);
                } while (local != comparand);
            }



        }
    
        /// <summary>
        /// <para>The CurrentScreen property simulates a General Workstation screen change. </para>
        /// Screens instantly track current screen
        /// </summary>
        public static PanScreens CurrentScreen
        {
            get
            {
                return currentScreen;
            }
            set
            {
                // Assigning the screen already shown does nothing, so PreviousScreen keeps its
                // value and no event fires.
                if (currentScreen != value)
                {
                    previousScreen = currentScreen;
                    currentScreen = value;
                    // The local copy stops a concurrent unsubscribe from clearing the field
                    // between the null check and the call.
                    PanScreenMessageHandler handler = panScreenChanged;
                    if (handler != null)
                        handler(null, new PanScreenMessageArgs(currentScreen));
                }
            }
        }
        /// <summary>
        /// Send current screen info to control module
        /// </summary>
        public static void SendPanelChange()
        {
            CMManager.ControlModule.SendMessage("CurrentScreen=" + CurrentScreen.ToString());
        }
    }

    /// <summary>
    /// Message args for panel screens message
    /// </summary>
    public class PanScreenMessageArgs : EventArgs
    {
        private PanScreenMessage scrnMessage = new PanScreenMessage();

        public PanScreenMessage ScrnMessage
        {
            get { return scrnMessage; }
            set { scrnMessage = value; }
        }

        public PanScreenMessageArgs()
        {

        }
        public PanScreenMessageArgs(PanScreenMessage sm)
        {
            scrnMessage = sm;
        }
        public PanScreenMessageArgs(PanScreens screen)
        {
            // Sets the screen on the PanScreenMessage created by the field initializer.
            scrnMessage.Screen = screen;
        }
    }
}
