using System;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// Derives from MarshalByRefObject so that other application domains reach this object through
    /// a proxy instead of a copy.
    /// </summary>
    public class PanScreenMessage : MarshalByRefObject, IDisposable
    {
        private bool disposed = false;
        private PanScreens screen;

        public PanScreens Screen
        {
            get { return screen; }
            set { screen = value; }
        }

        /// <summary>
        /// Empty constructor for this object.
        /// </summary>
        public PanScreenMessage()
        {
        }

        /// <summary>
        /// Finalizer for this object.
        /// </summary>
       ~PanScreenMessage()
        {
            // Passes false because other managed objects may already be finalized when the
            // finalizer runs.
            this.Dispose(false);
        }

        /// <summary>
        /// Actual method called for some garbage collection
        /// / object destruction.
        /// </summary>
        /// <param name="disposing">If this is true, it means the GC is not involved.</param>
        protected void Dispose(bool disposing)
        {
            // The flag makes repeated calls do nothing, whether they come from Dispose or from the
            // finalizer.
            if (!disposed)
            {
                if (disposing)
                {
                    // Managed code destruction here
                }

                // Native code destruction here
            }
            disposed = true;
        }

        /// <summary>
        /// This function is explicitly called by the user / app to
        /// destroy this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);      // No need to finalize now; finalization done in Dispose(bool)
        }
    }
}
