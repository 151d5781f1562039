using System;

namespace SolriDor.Panoramic.SensorController
{
	/// <summary>
    /// Base message for all sensor controler commands like CREATEDEVICE; SETPARAM etc.
	/// </summary>
	public class SC_RequestMessage: SC_Message
	{
        private bool disposed = false;
		/// <summary>
		/// local ip address
		/// </summary>
		private string localIP;
		/// <summary>
		/// local  port number
		/// </summary>
		private int localPort ;
        /// <summary>
        /// Image mode = low power or high power
        /// </summary>
        private SolriDor.Filters.ImageMode picMode ;
        /// <summary>
        /// Name of the param to get
        /// </summary>
        private string paramName;
        /// <summary>
        /// Value of the param
        /// </summary>
        private string paramValue;

		/// <summary>
		/// Constructor
		/// </summary>
        /// <param name="cmd">command - GET;SET;CLOSE etc</param>
		/// <param name="lIp">local IP</param>
		/// <param name="lPort">local port number</param>
		/// <param name="iMode">Image Mode - High or Low Power</param>
        public SC_RequestMessage(string cmd , string lIp, int lPort, SolriDor.Filters.ImageMode iMode)
			: base(cmd)
		{
            //set IP and port
			localIP = lIp;
			// ParamName and ParamValue start null; GET, CAPTURE, STATUS, RESET and CLOSE never
			// read them.
			localPort = lPort;
            //set image mode
            picMode = iMode;
            //name of param
            paramName = null;
            //value of param
            paramValue = null;
		}


		/// <summary>
		/// Constructor
		/// </summary>
        /// <param name="msgId">message id</param>
        /// <param name="cmd">command - GET;SET;CLOSE etc</param>
		/// <param name="lIp">local IP</param>
		/// <param name="lPort">local port number</param>
		/// <param name="iMode">Image Mode - High or Low Power</param>
        public SC_RequestMessage(string msgId , string cmd, string lIp, int lPort, SolriDor.Filters.ImageMode iMode)
			: base(msgId , cmd)
		{
            //set IP and port
			localIP = lIp;
			// Same as the constructor without a message id, except that the id is passed to the
			// base class instead of being created there.
			localPort = lPort;
            //set image mode
            picMode = iMode;
            //name of param
            paramName = null;
            //value of param
            paramValue = null;
		}
        /// <summary>
        /// Constructor to create a message to get a parameter
        /// </summary>
        /// <param name="cmd">command</param>
        /// <param name="lIp">IP address of control module</param>
        /// <param name="lPort">Port number for control module</param>
        /// <param name="pName">parameter name</param>
        public SC_RequestMessage(string cmd, string lIp, int lPort , string pName)
            : base( cmd)
        {
            // Mode is fixed to HIGHPOWER here because GETPARAM never reads it when the buffer is
            // built.
            localIP = lIp;
            localPort = lPort;
            //set image mode
            picMode = Filters.ImageMode.HIGHPOWER;
            //name of param
            paramName = pName;
            //value is null
            paramValue = null;
        }

        /// <summary>
        /// Constructor to create a message to set a parameter
        /// </summary>
        /// <param name="cmd">command</param>
        /// <param name="lIp">IP address of control module</param>
        /// <param name="lPort">Port number for control module</param>
        /// <param name="pName">parameter name</param>
        /// <param name="pValue">parameter value</param>
        public SC_RequestMessage(string cmd, string lIp, int lPort, string pName , string pValue)
            : base(cmd)
        {
            // SETPARAM ignores the image mode as well, so only the name and value reach the wire.
            localIP = lIp;
            localPort = lPort;
            //set image mode
            picMode = Filters.ImageMode.HIGHPOWER;
            //name of param
            paramName = pName;
            //value 
            paramValue =pValue;
        }

		/// <summary>
		/// Local IP
		/// </summary>
		public string LocalIP
		{
			get {return localIP;}
			set {localIP = value;}
		}
		/// <summary>
		/// Local port
		/// </summary>
		public int LocalPort
		{
			get {return localPort;}
			set {localPort = value;}
		}

		/// <summary>
		/// Image mode is high or low power
		/// </summary>
        public SolriDor.Filters.ImageMode PicMode
		{
			get {return picMode;}
			set {picMode = value;}
		}

        /// <summary>
        /// Name of the parameter to get
        /// </summary>
        public string ParamName
        {
            get { return paramName; }
            set { paramName = value; }
        }
        /// <summary>
        /// value of the parameter
        /// </summary>
        public string ParamValue
        {
            get { return paramValue; }
            set { paramValue = value; }
        }
		/// <summary>
		/// Buid the command buffer
		/// </summary>
		/// <param name="msg">buffer</param>
		public void GetCommandBuffer(out string msg)
		{
			// Starts as null so that msg is still null if building the header or body throws; on
			// success it always holds header followed by body.
			msg = null;
			string header = null , end = null;

			GetMessageHeader(ref header);

            // Only GETPARAM, GET, CAPTURE and SETPARAM add lines after CMD; every other command,
            // such as STATUS, RESET or CLOSE, sends the header and the CMD line alone.
            if (Command.Equals(SCCommand.GETPARAM))
            {
                //get param message
                end = P500RequestHeader.CMD + Command + P500MessageDelimiter.CR + P500MessageDelimiter.LF
                        + P500RequestHeader.NAME + ParamName + P500MessageDelimiter.CR + P500MessageDelimiter.LF;
            }
            else if (Command.Equals(SCCommand.GET) || Command.Equals(SCCommand.CAPTURE))
            {
                // Only NOPOWER and HALFPOWER get their own values; LOWPOWER, HIGHPOWER and any
                // other mode fall through to the high power value.
                string pMode;
                //if no power image
                if (picMode == Filters.ImageMode.NOPOWER)
                {
                    //mode 0
                    pMode = 0.ToString();
                }
                else if (picMode == Filters.ImageMode.HALFPOWER)
                {
                    //low power mode
                    pMode = 0x20000000.ToString();
                }
                else
                {
                    //high power mode
                    pMode = 0x40000000.ToString();
                }
                //get or capture message
                 end = P500RequestHeader.CMD + Command + P500MessageDelimiter.CR + P500MessageDelimiter.LF
                        + P500RequestHeader.MODE + pMode + P500MessageDelimiter.CR + P500MessageDelimiter.LF;
            }
            else if (Command.Equals(SCCommand.SETPARAM))
            {
                 // A null ParamName or ParamValue concatenates as an empty string, so the NAME or
                 // VALUE line is still sent, with nothing after the tag.
                 end = P500RequestHeader.CMD + Command + P500MessageDelimiter.CR + P500MessageDelimiter.LF
                        + P500RequestHeader.NAME + ParamName  + P500MessageDelimiter.CR + P500MessageDelimiter.LF +
                        P500RequestHeader.VALUE + ParamValue  + P500MessageDelimiter.CR + P500MessageDelimiter.LF;
            }
            else 
            {
                //else
                end = P500RequestHeader.CMD + Command + P500MessageDelimiter.CR + P500MessageDelimiter.LF;
            }
            
			// Each line ends with CR then LF, and the header comes first, so the message always
			// opens with the ID, IP and PORT lines in that order.
			msg = header + end;
		}

		/// <summary>
		/// Get message header 
		/// </summary>
		/// <param name="header">Header</param>
		public void GetMessageHeader(ref string header)
		{
			// build the header
			header = P500RequestHeader.ID + MessageId
				+ P500MessageDelimiter.CR + P500MessageDelimiter.LF
				+P500RequestHeader.IP +  LocalIP 
				+ P500MessageDelimiter.CR + P500MessageDelimiter.LF
				+P500RequestHeader.PORT +  LocalPort.ToString() 
				+ P500MessageDelimiter.CR + P500MessageDelimiter.LF;
		}
        /// <summary>
        /// Resets the fields only once; a second call skips both the reset and the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    //set all to defualts

                    //local IP
                    localIP = null;
                    //local port
                    localPort = 0;
                    //param name
                    paramName = null;
                    //param value
                    paramValue = null;
                    //picture mode
                    picMode = Filters.ImageMode.HIGHPOWER;
                }
                // Called even when disposing is false, so base cleanup still runs from a finalizer
                // path.
                base.Dispose(disposing);
            }
            // Set after the base call; if base.Dispose throws, the flag stays false and a later
            // call repeats the work.
            disposed = true;
        }
	}

    /// <summary>
    /// Class to request status
    /// </summary>
    public class SCRequestStatusMessage : SC_RequestMessage
    {
        /// <summary>
        /// bool value to represent disposed state of current instance.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lIp">IP address of control module</param>
        /// <param name="lPort">Port number for control module</param>
        public SCRequestStatusMessage(string lIp, int lPort)
            : base(SCCommand.STATUS, lIp, lPort, Filters.ImageMode.HIGHPOWER)
        {
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">is disposing-bool</param>
        protected override void Dispose(bool disposing)
        {
            // Each subclass keeps its own disposed flag, so the base class also guards against
            // running twice.
            if (!disposed)
            {
                base.Dispose(disposing);
            }
            disposed = true;
        }
    }

    /// <summary>
    /// Class to request reset
    /// </summary>
    public class SCRequestResetMessage : SC_RequestMessage
    {
        /// <summary>
        /// bool value to represent disposed state of current instance.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lIp">IP address of control module</param>
        /// <param name="lPort">Port number for control module</param>
        public SCRequestResetMessage(string lIp, int lPort)
            : base(SCCommand.RESET, lIp, lPort, Filters.ImageMode.HIGHPOWER)
        {
        }


        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">is disposing-bool</param>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                base.Dispose(disposing);
            }
            disposed = true;
        }
    }

    /// <summary>
    /// Class to request close
    /// </summary>
    public class SCRequestCloseMessage : SC_RequestMessage
    {
        /// <summary>
        /// bool value to represent disposed state of current instance.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="msgId">message id</param>
        /// <param name="lIp">IP address of control module</param>
        /// <param name="lPort">Port number for control module</param>
        public SCRequestCloseMessage(string msgId , string lIp, int lPort)
            : base(msgId , SCCommand.CLOSE, lIp, lPort, Filters.ImageMode.HIGHPOWER)
        {
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">is disposing-bool</param>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                base.Dispose(disposing);
            }
            disposed = true;
        }
    }

    /// <summary>
    /// Class to capture an image
    /// </summary>
    public class SCRequestCaptureMessage : SC_RequestMessage
    {
        /// <summary>
        /// bool value to represent disposed state of current instance.
        /// </summary>
        private bool disposed = false;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lIp">IP address of control module</param>
        /// <param name="lPort">Port number for control module</param>
        /// <param name="pMode">Image mode-HP or LP</param>
        public SCRequestCaptureMessage(string lIp, int lPort, Filters.ImageMode pMode)
            : base(SCCommand.CAPTURE , lIp, lPort, pMode)
        {
        }


        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">is disposing-bool</param>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                base.Dispose(disposing);
            }
            disposed = true;
        }
    }

    /// <summary>
    /// Class to get an image
    /// </summary>
    public class SCRequestGetMessage : SC_RequestMessage
    {
        /// <summary>
        /// bool value to represent disposed state of current instance.
        /// </summary>
        private bool disposed = false;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="msgId">message id</param>
        /// <param name="lIp">IP address of control module</param>
        /// <param name="lPort">Port number for control module</param>
        /// <param name="pMode">Image mode-HP or LP</param>
        public SCRequestGetMessage(string msgId , string lIp, int lPort, Filters.ImageMode pMode)
            : base(msgId , SCCommand.GET , lIp, lPort, pMode)
        {
        }


        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">is disposing-bool</param>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                base.Dispose(disposing);
            }
            disposed = true;
        }
    }


    /// <summary>
    /// Class to get possible value of a parameter or create a device
    /// </summary>
   public class CreateDeviceMessage : SC_RequestMessage
   {

       /// <summary>
       /// bool value to represent disposed state of current instance.
       /// </summary>
       private bool disposed = false;

       /// <summary>
       /// Constructor
       /// </summary>
       /// <param name="lIp">IP address of control module</param>
       /// <param name="lPort">Port number for control module</param>
       /// <param name="pName">Parameter name-GetParam in this case</param>
       public CreateDeviceMessage(string lIp, int lPort , string pName)
           : base(SCCommand.GETPARAM, lIp, lPort  , pName )
       {
       }

       /// <summary>
       /// Constructor
       /// </summary>
       /// <param name="lIp">IP address of control module</param>
       /// <param name="lPort">Port number for control module</param>
       /// <param name="pName">Parameter name-SetParam in this case</param>
       /// <param name="pValue">Parameter value</param>
       public CreateDeviceMessage(string lIp, int lPort, string pName , string pValue )
           : base(SCCommand.SETPARAM, lIp, lPort, pName , pValue )
       {
       }

       /// <summary>
       /// Dispose
       /// </summary>
       /// <param name="disposing">is disposing-bool</param>
       protected override void Dispose(bool disposing)
       {
           if (!disposed)
           {
               base.Dispose(disposing);
           }
           disposed = true;
       }
   }
}
