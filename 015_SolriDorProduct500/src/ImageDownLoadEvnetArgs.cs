/*
 * Carries the byte length and error code of an image download as event data, starting at 0 and
 * NO_ERROR when built without arguments. Dispose() runs the managed cleanup, which logs and resets
 * both fields to those defaults, then suppresses the finalizer. The finalizer path only marks the
 * instance disposed.
 */
using System;
using SolriDor.Panoramic.SensorController;

namespace SolriDor.Product500
{
    public class ImageDownLoadEvnetArgs : EventArgs
    {
        private bool disposed = false;

        private int dataLength;
        public int DataLength
        {
            get { return dataLength; }
            set { dataLength = value; }
        }

        private ImageDownLoadErrorCode errorCode;
        public ImageDownLoadErrorCode ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        public ImageDownLoadEvnetArgs()
        {
            dataLength = 0;
            errorCode = ImageDownLoadErrorCode.NO_ERROR;
        }

        /// <summary>
        /// Neither value is checked, so any length, including a negative one, is stored as given.
        /// </summary>
        public ImageDownLoadEvnetArgs(int dataLength, ImageDownLoadErrorCode errorCode)
        {
            this.dataLength = dataLength;
            this.errorCode = errorCode;
        }

        ~ImageDownLoadEvnetArgs()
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
                if (disposing)
                {
                    Console.WriteLine("ImageDownLoadEvnetArgs: Dispose to release managed resource.");
                    dataLength = 0;
                    errorCode = ImageDownLoadErrorCode.NO_ERROR;
                }
            }
            // The flag is set after the check, so a second Dispose() skips both the reset and the
            // log line.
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
