using System;

namespace SolriDor.Panoramic.SensorController
{
    /// <summary>
    /// Event argument class for imageDownLoad function.
    /// </summary>
    public class ImageDownLoadEventArgs : System.EventArgs
    {
        private bool disposed = false;
        private int dataLength;
        private ImageDownLoadErrorCode errorCode;

        /// <summary>
        /// the Sensor data length.
        /// </summary>
        public Int32 DataLength
        {
            get { return dataLength; } set { dataLength = value; }
        }

        /// <summary>
        /// the sensor error code, if there is no error, set to NO_ERROR.
        /// </summary>
        public ImageDownLoadErrorCode ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        /// <summary>
        /// Constructor for EventArgs.
        /// </summary>
        public ImageDownLoadEventArgs()
        {
            // Defaults describe a zero-length download with no error.
            dataLength = 0;
            errorCode = ImageDownLoadErrorCode.NO_ERROR;
        }

        /// <summary>
        /// Constructor for ImageDownLoad event args.
        /// </summary>
        public ImageDownLoadEventArgs(int dataLength, ImageDownLoadErrorCode errorCode)
        {
            this.dataLength = dataLength;
            this.errorCode = errorCode;
        }

        /// <summary>
        /// Desctructor.
        /// </summary>
        ~ImageDownLoadEventArgs()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose resource code.
        /// </summary>
        /// <param name="disposing">True, Dispose managed resource, False do not dispose.</param>
        protected virtual void Dispose(bool disposing)
        {
            if(!disposed)
            {
                // Fields are reset and the message logged only on an explicit Dispose; the
                // finalizer path leaves both untouched.
                if(disposing)
                {
                    Console.WriteLine("ImageDownLoadEvnetArgs: Dispose to release managed resource.");
                    this.dataLength = 0;
                    this.errorCode = ImageDownLoadErrorCode.NO_ERROR;
                }
            }
            disposed = true;
        }

        /// <summary>
        /// User called Dispose function.
        /// </summary>
        public void Dispose()
        {
            // The class does not declare IDisposable, so this runs only through a direct call and
            // a using block cannot wrap it.
            Dispose(true);
            // After an explicit Dispose the finalizer is skipped, so Dispose(false) never follows
            // it.
            GC.SuppressFinalize(this);
        }
    }
}
