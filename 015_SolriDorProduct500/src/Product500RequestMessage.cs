#region Using directives

using SolriDor.Filters;

using System;
using Product500Command = SolriDor.Panoramic.SensorController.SCCommand;
using SolriDor.Panoramic.SensorController;

#endregion

namespace SolriDor.Product500
{
    #region P500RequestMessage Class

    /// <summary>
    /// Class describing request messages sent to Product 500 scanner.
    /// </summary>
    public class Product500RequestMessage : Product500Message
    {
        #region private variables
        private bool disposed;
        #endregion

        #region Public Member Variables
        /// <summary>
        /// The parameter fields stay null for every command except GETPARAM and SETPARAM.
        /// </summary>
        private string localIP;
        private int localPort;
        private ImageMode picMode;
        private string paramName;
        private string paramValue;
        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Create the request message object on the specified
        /// image capture command.
        /// </summary>
        /// <param name="lIp">local IP address</param>
        /// <param name="lPort">local port number</param>
        /// <param name="iMode">type of image capture mode</param>
        public Product500RequestMessage(string cmd, string lIp, int lPort, ImageMode iMode)
            : base(cmd)
        {
            localIP = lIp;
            localPort = lPort;
            picMode = iMode;
            paramName = null;
            paramValue = null;
        }


        /// <summary>
        /// Create the request message object on the specified
        /// image capture command.
        /// </summary>
        /// <param name="msgId">message id</param>
        /// <param name="lIp">local IP address</param>
        /// <param name="lPort">local port number</param>
        /// <param name="iMode">type of image capture mode</param>
        public Product500RequestMessage(string msgId, string cmd, string lIp, int lPort, ImageMode iMode)
            : base(msgId, cmd)
        {
            localIP = lIp;
            localPort = lPort;
            picMode = iMode;
            paramName = null;
            paramValue = null;
        }


        /// <summary>
        /// Create the request message object on the specified
        /// a get parameter request command.
        /// </summary>
        /// <param name="cmd">command to be issued</param>
        /// <param name="lIp">local IP address</param>
		/// <param name="lPort">local port number</param>
        /// <param name="pName">parameter name to get</param>
        public Product500RequestMessage(string cmd, string lIp, int lPort, string pName)
            : base(cmd)
        {
            localIP = lIp;
            localPort = lPort;
            // With a parameter request the mode is never read, so 0 is only a placeholder value of
            // the enum.
            picMode = 0;
            paramName = pName;
            paramValue = null;
        }


        /// <summary>
        /// Create the request message object on the specified
        /// a set parameter request command.
        /// </summary>
        /// <param name="cmd">command to be issued</param>
        /// <param name="lIp">local IP address</param>
        /// <param name="lPort">local port number</param>
        /// <param name="pName">parameter name to set</param>
        /// <param name="pValue">parameter value to set</param>
        public Product500RequestMessage(string cmd, string lIp, int lPort, string pName, string pValue)
            : base(cmd)
        {
            localIP = lIp;
            localPort = lPort;
            picMode = 0;
            paramName = pName;
            paramValue = pValue;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Local IP address of the host PC client.
        /// </summary>
        public string LocalIP
        {
            get { return localIP; }
            set { localIP = value; }
        }


        /// <summary>
        /// Port number asigned to local PC client for P500 messages.
        /// </summary>
        public int LocalPort
        {
            get { return localPort; }
            set { localPort = value; }
        }


        /// <summary>
        /// Image type to be acguired by the P500 Scanner.
        /// </summary>
        public ImageMode PicMode
        {
            get { return picMode; }
            set { picMode = value; }
        }


        /// <summary>
        /// Name of the parameter to read or set.
        /// </summary>
        public string ParamName
        {
            get { return paramName; }
            set { paramName = value; }
        }


        /// <summary>
        /// Value of the parameter to read or set.
        /// </summary>
        public string ParamValue
        {
            get { return paramValue; }
            set { paramValue = value; }
        }
        #endregion

        #region Member functions
        /// <summary>
        /// Get the Product 500 command to be sent.
        /// </summary>
        /// <param name="msg">P500 request message buffer</param>
        public void GetCommandBuffer (ref string msg)
        {
            // The message is the header lines followed by the body lines. Each line ends with CR
            // LF, and the header always comes first.
            string header = null;
            string body = null;

            //
            // Compose the header of the request message.
            //
            GetMessageHeader (ref header);


            //
            // Compose the body of the request message.
            //
            if (Command.Equals(Product500Command.GETPARAM))
            {
                // A null ParamName concatenates as empty text, so the NAME line is still sent,
                // with nothing after its header.
                body = P500RequestHeader.CMD + Command + P500MessageDelimiter.CR +
                    P500MessageDelimiter.LF +
                    P500RequestHeader.NAME + ParamName + P500MessageDelimiter.CR +
                    P500MessageDelimiter.LF;
            }
            else if (Command.Equals(Product500Command.GET) || Command.Equals(Product500Command.CAPTURE))
            {
                String imageMode;
                // Any mode other than BINARY and GRAY_SCALE asks for color.
                if (picMode == ImageMode.BINARY)
                {
                    imageMode = Product500ImageMode.MODE_BINARY.ToString();
                }
                else if (picMode == ImageMode.GRAY_SCALE)
                {
                    imageMode = Product500ImageMode.MODE_GRAYSCALE.ToString();
                }
				else
				{
					imageMode = Product500ImageMode.MODE_COLOR.ToString();
				}

                body = P500RequestHeader.CMD + Command + P500MessageDelimiter.CR +
                    P500MessageDelimiter.LF +
                    P500RequestHeader.MODE + imageMode + P500MessageDelimiter.CR +
                    P500MessageDelimiter.LF;
            }
            else if (Command.Equals(Product500Command.SETPARAM))
            {
                // SETPARAM sends three lines: CMD, NAME, VALUE; a null ParamValue becomes an empty
                // VALUE line.
                body = P500RequestHeader.CMD + Command + P500MessageDelimiter.CR +
                    P500MessageDelimiter.LF +
                    P500RequestHeader.NAME + ParamName + P500MessageDelimiter.CR +
                    P500MessageDelimiter.LF +
                    P500RequestHeader.VALUE + ParamValue + P500MessageDelimiter.CR +
                    P500MessageDelimiter.LF;
            }
            else
            {
                // STATUS, RESET, CLOSE and any other command send only the CMD line. The mode and
                // parameter fields are ignored.
                body = P500RequestHeader.CMD + Command + P500MessageDelimiter.CR +
                    P500MessageDelimiter.LF;
            }


            //
            // Compose the result message buffer by concatenating the body
            // to the header.
            //
            msg = header + body;
        }



        /// <summary>
        /// Compose the header of a request message using the local
        /// ip address and the port number.
        /// </summary>
        /// <param name="header">request message header</param>
        public void GetMessageHeader(ref string header)
        {
            // Three lines in a fixed order: ID, IP, PORT. A null MessageId or LocalIP becomes
            // empty text, and the port is written as its decimal digits.
            header = P500RequestHeader.ID + MessageId + P500MessageDelimiter.CR +
                P500MessageDelimiter.LF +
                P500RequestHeader.IP + LocalIP + P500MessageDelimiter.CR +
                P500MessageDelimiter.LF +
                P500RequestHeader.PORT + LocalPort.ToString() + P500MessageDelimiter.CR +
                P500MessageDelimiter.LF;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// This method disposes the instance of the Product500RequestMessage class
        /// calling the base class dispose method.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
		{
            if (!disposed)
            {
                if (disposing)
                {
                    // Only references and values are reset; base.Dispose below still runs whether
                    // disposing is true or false.
                    localIP = null;
                    localPort = 0;
                    paramName = null;
                    paramValue = null;
                    picMode = 0;
                }

                base.Dispose(disposing);
            }

            disposed = true;
		}
		#endregion
	}
    #endregion

    #region P500RequestStatusMessage Class

    /// <summary>
    /// Class of a status request message sent to Product 500 scanner.
    /// </summary>
    public class P500RequestStatusMessage : Product500RequestMessage
    {
        #region private variables
        /// <summary>
        /// The 0 passed to the base constructor binds to the ImageMode overload, because a constant
        /// 0 converts to any enum type and not to string. Each class keeps its own disposed flag,
        /// so its base.Dispose runs only once.
        /// </summary>
        private bool disposed;
        #endregion
        #region Constructor / Destructor

        /// <summary>
        /// Create the status request message object of the given local
        /// IP address and the port number.
        /// </summary>
        /// <param name="lIp">Local IP address</param>
        /// <param name="lPort">Port number</param>
        public P500RequestStatusMessage(string lIp, int lPort)
            : base(Product500Command.STATUS, lIp, lPort, 0)
        {
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// This method disposes the instance of the P500RequestStatusMessage class
        /// calling the base class dispose method.
        /// </summary>
        /// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
            if (!disposed)
            {
                base.Dispose(disposing);
			}

            disposed = true;
		}
		#endregion
	}
    #endregion

    #region P500RequestResetMessage Class

    /// <summary>
    /// Class of a reset request message.
    /// </summary>
    public class P500RequestResetMessage : Product500RequestMessage
    {
        #region private variables
        /// <summary>
        /// As with the status message, 0 selects the ImageMode overload, and only the CMD line goes
        /// into the body.
        /// </summary>
        private bool disposed;
        #endregion
        #region Constructor / Destructor

        /// <summary>
        /// Create the reset request message object of the given local
        /// IP address and the port number.
        /// </summary>
        /// <param name="lIp">Local IP address</param>
        /// <param name="lPort">Port number</param>
        public P500RequestResetMessage(string lIp, int lPort)
            : base(Product500Command.RESET, lIp, lPort, 0)
        {
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// This method disposes the instance of the P500RequestResetMessage class
        /// calling the base class dispose method.
        /// </summary>
        /// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
            if (!disposed)
            {
                base.Dispose(disposing);
            }

            disposed = true;
		}
        #endregion
    }
    #endregion

    #region P500RequestCloseMessage Class

    /// <summary>
    /// Class of a close request message.
    /// </summary>
    public class P500RequestCloseMessage : Product500RequestMessage
    {
        #region private variables
        /// <summary>
        /// Unlike the status and reset messages, this one carries the caller's message id into the
        /// ID header line.
        /// </summary>
        private bool disposed;
        #endregion
        #region Constructor / Destructor

        /// <summary>
        /// Create a close request message object of the given local
        /// IP address and the port number.
        /// </summary>
        /// <param name="msgId">Message id</param>
        /// <param name="lIp">Local IP address</param>
        /// <param name="lPort">Port number</param>
        public P500RequestCloseMessage(string msgId, string lIp, int lPort)
            : base(msgId, Product500Command.CLOSE, lIp, lPort, 0)
        {
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// This method disposes the instance of the P500RequestCloseMessage class
        /// calling the base class dispose method.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
		{
            if (!disposed)
            {
                base.Dispose(disposing);
            }

            disposed = true;
        }
        #endregion
    }
    #endregion

    #region P500RequestCaptureMessage Class

    /// <summary>
    /// Class of a capture image request message.
    /// </summary>
    public class P500RequestCaptureMessage : Product500RequestMessage
    {
        #region private variables
        /// <summary>
        /// Only this message and the get message pass a real ImageMode, which becomes the MODE line
        /// of the body.
        /// </summary>
        private bool disposed;
        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Create a capture request message of the given local
        /// IP address and the port number.
        /// </summary>
        /// <param name="lIp">Local IP address</param>
        /// <param name="lPort">Port number</param>
        /// <param name="pMode">Image capture mode</param>
        public P500RequestCaptureMessage(string lIp, int lPort, ImageMode pMode)
            : base(Product500Command.CAPTURE, lIp, lPort, pMode)
        {
        }
        #endregion
        #region IDisposable Members

        /// <summary>
        /// This method disposes the instance of the P500RequestCaptureMessage class
        /// calling the base class dispose method.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
		{
            if (!disposed)
            {
                base.Dispose(disposing);
            }

            disposed = true;
        }
        #endregion
    }
    #endregion

    #region P500RequestGetMessage Class

    /// <summary>
    /// Class of a get request message.
    /// </summary>
    public class P500RequestGetMessage : Product500RequestMessage
    {
        #region private variables
        /// <summary>
        /// Carries the caller's message id and image mode; the body matches the capture message's
        /// body apart from the command.
        /// </summary>
        private bool disposed;
        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Create a get image request message of the given local
        /// IP address and the port number.
        /// </summary>
        /// <param name="msgId">Message id</param>
        /// <param name="lIp">Local IP address</param>
        /// <param name="lPort">Port number</param>
        /// <param name="pMode">PIcture mode</param>
        public P500RequestGetMessage(string msgId, string lIp, int lPort, ImageMode pMode)
            : base(msgId, Product500Command.GET, lIp, lPort, pMode)
        {
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// This method dispose the instance of the P500RequestGetMessage class
        /// calling the base class dispose method.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
		{
            if (!disposed)
            {
                base.Dispose(disposing);
            }

            disposed = true;
        }
        #endregion
    }
    #endregion

    #region CreateDeviceMessage Class

    /// <summary>
    /// Class of a create-device request message.
    /// </summary>
    public class CreateDeviceMessage : Product500RequestMessage
    {
        #region private variables
        /// <summary>
        /// The three-argument form builds a GETPARAM request and the four-argument form a SETPARAM
        /// request.
        /// </summary>
        private bool disposed;
        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Create a get-parameter request message of the given local
        /// IP address, the port number and the parameter name.
        /// </summary>
        /// <param name="lIp">Local IP address</param>
        /// <param name="lPort">Port number</param>
        /// <param name="pName">Parameter name</param>
        public CreateDeviceMessage(string lIp, int lPort, string pName)
            : base(Product500Command.GETPARAM, lIp, lPort, pName)
        {
        }



        /// <summary>
        /// Create a set-parameter request message of the given local
        /// IP address, the port number and the parameter name.
        /// </summary>
        /// <param name="lIp">Local IP address</param>
        /// <param name="lPort">Port number</param>
        /// <param name="pName">Parameter name</param>
        /// <param name="pValue">Parameter value</param>
        public CreateDeviceMessage(string lIp, int lPort, string pName, string pValue)
            : base(Product500Command.SETPARAM, lIp, lPort, pName, pValue)
        {
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// This method disposes the instance of the CreateDeviceMessage class
        /// calling the base class dispose method.
        /// </summary>
        /// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
            if (!disposed)
            {
                base.Dispose(disposing);
            }

            disposed = true;
		}
        #endregion
    }
	#endregion
}
