using System;
using SolriDor.Filters;

namespace SolriDor.ProductPAN
{
    /// <summary>
    /// The class for SPAN messages.  This is sent by the requesting process
    /// and has all information required by the server.
    /// </summary>
    public class ProductPANMessageArgs : System.EventArgs, IDisposable
    {
        /// <summary>
        /// bool value to represent disposed state of current instance.
        /// </summary>
        private bool disposed = false;
        /// <summary>
		/// Command of the SCA message
		/// </summary>
		public string Command
		{
			get {return command;}
			set {command = value;}
		}
		/// <summary>
		/// Strings start empty rather than null so that readers can concatenate or compare them
		/// without checks.
		/// </summary>
		private string command = "";

		/// <summary>
		/// Status
		/// </summary>
        public SolriDor.Filters.DeviceStatusType Status
        {
            get { return status; }
            set { status = value; }
        }
        /// <summary>
        /// Param name that is requested
        /// </summary>
        public string ParamName
        {
            get { return paramname; }
            set { paramname = value; }
        }
        /// <summary>
        /// Param value
        /// </summary>
        public string ParamValue
        {
            get { return paramvalue; }
            set { paramvalue = value; }
        }
		/// <summary>
		/// Error code for the response message
		/// </summary>
		public string Errcode
		{
			get {return errcode;}
			set {errcode = value;}
		}
        /// <summary>
        /// Image recieved
        /// </summary>
        public SolriDor.Filters.PDSImage Img
        {
            get { return img; }
            set { img = value; }
        }

		private string paramname="";
        private string paramvalue = "";
        private string errcode = "";
        private SolriDor.Filters.DeviceStatusType status;
        private SolriDor.Filters.PDSImage img;

		// default constructor
		public ProductPANMessageArgs() : base()
		{
			command =  "";
			errcode = "";
            // The parameterless constructor sets a definite INITIALIZE status; the copy
            // constructor copies the status instead.
            status = Filters.DeviceStatusType.INITIALIZE;
            paramname = "";
            paramvalue = "";
            img = null;
		}

		/// <summary>
		/// Img is not copied, so a copy made from a message that carries an image has Img null.
		/// </summary>
		public ProductPANMessageArgs (ProductPANMessageArgs msg)
		{
			command =  msg.command;
			errcode = msg.errcode;
            status = msg.status;
            paramname = msg.paramname;
            paramvalue = msg.paramvalue;
		}

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {

                // Only command is cleared; Img and the other fields stay as they are after
                // Dispose.
                command = null;
            }
            disposed = true;

            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }
	}
}
