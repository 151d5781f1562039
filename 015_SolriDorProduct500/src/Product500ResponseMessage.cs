#region Using directives

using SolriDor.Common;

using System;
using Product500Command = SolriDor.Panoramic.SensorController.SCCommand;
using SolriDor.Panoramic.SensorController;
using System.Text;

#endregion

namespace SolriDor.Product500
{
    #region P500ResponseMessage Class

    /// <summary>
    /// Class of the common properties of a response message from the Product 500 scanner.
    /// </summary>
    public class Product500ResponseMessage : Product500Message
    {
        #region private variables
        private bool disposed;
        #endregion

        #region Public Member Variables

        private int dataLength;
        private string state = "";
        private bool msgCorrect;
        private string paramName = "";
        private string paramValue = "";
        private int sensorType = -1;
        /// <summary>
        /// This default contains no '2', so a reply without an error line counts as in order.
        /// </summary>
        private string error = "0: 0";
        private int msgLength;
        private byte[] msgBody;
        private bool completed;

        #endregion

        #region Properties

        /// <summary>
        /// Length of the response message body in bytes.
        /// </summary>
        public int DataLength
        {
            get { return dataLength; }
            set { dataLength = value; }
        }


        /// <summary>
        /// Flag indicating if the message is in correct order.
        /// </summary>
        public bool MsgCorrect
        {
            get { return msgCorrect; }
            set { msgCorrect = value; }
        }


        /// <summary>
        /// Current state of the Product 500.
        /// </summary>
        public string State
        {
            get { return state; }
            set { state = value; }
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


        /// <summary>
        /// Value indicating the type of the sensor of the P500 scanner.
        /// </summary>
        public int SensorType
        {
            get { return sensorType; }
            set { sensorType = value; }
        }


        /// <summary>
        /// Error codes resturned from the scanner.
        /// </summary>
        public string Error
        {
            get { return error; }
            set { error = value; }
        }


        /// <summary>
        /// Length of specified data in message body in bytes.
        /// </summary>
        public int MsgLength
        {
            get { return msgLength; }
            set { msgLength = value; }
        }


        /// <summary>
        /// Data in the response message body.
        /// </summary>
        public byte[] MsgBody
        {
            get { return msgBody; }
            set
            {
                // A null value is ignored and keeps the current body. Bytes are copied, so the
                // caller's array is not shared; an existing buffer is reused and only its first
                // value.Length bytes are overwritten.
                if (value != null)
                {
                    if (msgBody == null)
                    {
                        msgBody = new byte[value.Length];
                    }
                    Array.Copy(value, 0, msgBody, 0, value.Length);
                }
            }
        }


        /// <summary>
        /// Flag indicating if sending data to the Product 500 is completed.
        /// </summary>
        public bool Completed
        {
            get { return completed; }
            set { completed = value; }
        }


        /// <summary>
        /// Length of the chunk to be composed for progress shows.
        /// </summary>
        public int ProgressChunk
        {
            get
            {
                if (DataLength != 0)
                {
                    // Gives the number of received tenths: with DataLength 5000 and MsgLength 2500
                    // the tenth is 500 and the result is 5.
                    return MsgLength / (DataLength / 10);
                }
                else
                {
                    return 0;
                }
            }
        }
        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        public Product500ResponseMessage()
        {
        }


        /// <summary>
        /// The copy constructor
        /// </summary>
        /// <param name="rspMsg">the object to be copied from</param>
        public Product500ResponseMessage(Product500ResponseMessage rspMsg)
        {
            MessageId = rspMsg.MessageId;
            Command = rspMsg.Command;
            DataLength = rspMsg.DataLength;
            MsgCorrect = rspMsg.MsgCorrect;
            Error = rspMsg.Error;
            SensorType = rspMsg.SensorType;

            ParamName = rspMsg.ParamName;
            ParamValue = rspMsg.ParamValue;
            State = rspMsg.State;
            // The bytes go into a fresh array because this new object's body is still null; a null
            // source body leaves it null.
            MsgBody = rspMsg.MsgBody;
            MsgLength = rspMsg.MsgLength;
            Completed = rspMsg.Completed;
        }


        /// <summary>
        /// Construct the message by message id, command and data length.
        /// </summary>
        /// <param name="msgId">the message id to be assigned</param>
        /// <param name="cmd">the command to be assigned</param>
        /// <param name="len">the length of data to be assigned</param>
		public Product500ResponseMessage(string msgId, string cmd, int len)
            : base(msgId, cmd)
        {
            DataLength = len;
        }

        #endregion

        #region Member functions

        /// <summary>
        /// Parse Product 500 status.
        /// </summary>
        public void ParseStatusLike()
        {
            char[] delimiters = { P500MessageDelimiter.CR, P500MessageDelimiter.LF };
            int pos = 0;
            //
            // The message body of a response message is like this:
            //      state=No Connection
            //      error=AACDC2 000003
            //      sensor_type=3
            //
            string buf = Encoding.ASCII.GetString(msgBody, 0, DataLength);
            // Blank entries from CR LF pairs are dropped. Each value is the trimmed text after the
            // first '='; a line with no '=' yields the whole line, because IndexOf gives -1 and
            // the substring starts at 0.
            string[] statusValues = buf.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            foreach (string status in statusValues)
            {
                if (status.StartsWith(P500ResponseHeader.STATE))
                {
                    pos = status.IndexOf(P500MessageDelimiter.EQUAL);
                    state = status.Substring(pos + 1).Trim();
                }
                else if (status.StartsWith(P500ResponseHeader.ERROR))
                {
                    pos = status.IndexOf(P500MessageDelimiter.EQUAL);
                    error = status.Substring(pos + 1).Trim();
                }
                else
                {
                    if (status.StartsWith(P500ResponseHeader.SENSOR))
                    {
                        pos = status.IndexOf(P500MessageDelimiter.EQUAL);
                        // Non-numeric text throws FormatException here; AddMsgBody catches it.
                        sensorType = Convert.ToInt32(status.Substring(pos + 1).Trim());
                    }
                    else
                    {
                        // Parsing stops at the first line that matches no known prefix, and later
                        // lines are ignored even if they would match.
                        break;
                    }
                }
            }
        }



        /// <summary>
        /// Parse Product 500 response to GETPARAM and SETPARAM.
        /// </summary>
        public void ParseParamLike()
        {
            char[] delimiters = { P500MessageDelimiter.CR, P500MessageDelimiter.LF };
            int pos = 0;
            //
            // The message body of a response message is like this:
            //      name = Pixels Per Meter Y
            //      value = 45454
            //
            string buf = Encoding.ASCII.GetString(msgBody, 0, DataLength);
            // A reply with an error line anywhere is read as a status reply instead, so ParamName
            // and ParamValue keep their previous values.
            if (buf.Contains(P500ResponseHeader.ERROR))
            {
                ParseStatusLike();
				return;
            }
            string[] strValues = buf.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            foreach (string value in strValues)
            {
                if (value.StartsWith(P500ResponseHeader.NAME))
                {
                    pos = value.IndexOf(P500MessageDelimiter.EQUAL);
                    paramName = value.Substring(pos + 1).Trim();
                }
                else
                {
                    if (value.StartsWith(P500ResponseHeader.VALUE))
                    {
                        pos = value.IndexOf(P500MessageDelimiter.EQUAL);
                        paramValue = value.Substring(pos + 1).Trim();
                    }
                    else
                    {
                        // As in ParseStatusLike, the first unknown line ends parsing.
                        break;
                    }
                }
            }
        }



        /// <summary>
        /// Add the newly read bytes to the proper position of message body.
        /// </summary>
        /// <param name="msgSrcBody">source bytes</param>
        /// <param name="size">bytes to be added to the message body</param>
        /// <param name="offs">starting offset in the source bytes</param>
        public void AddMsgBody(byte[] msgSrcBody, int size, int offs)
        {
            try
            {
                //
                // If the number of bytes to be appended to the message
                // body is 0 and the source bytes are not 0 bytes, ignore.
                //
                if (size > 0)
                {
                    // The buffer is sized once from dataLength on the first non-empty chunk, so
                    // DataLength must be set before any data is added.
                    if (msgBody == null)
                    {
                        msgBody = new byte[dataLength];
                    }
                    // Chunks are written at the current MsgLength, so they must be added in
                    // arrival order. MsgLength grows only after a successful copy, so a failed
                    // copy leaves the count unchanged.
                    Array.Copy(msgSrcBody, offs, msgBody, MsgLength, size);
                    MsgLength = MsgLength + size;
                }

                //
                // Parse the message body when it is completely constructed.
                //
                if ((DataLength != 0) && (DataLength == MsgLength))
                {
                    // Completion needs an exact match. A zero DataLength never completes, and a
                    // chunk that would run past the buffer makes the copy above throw.
                    Completed = true;
                    if (Command.Equals(Product500Command.STATUS) || Command.Equals(Product500Command.CLOSE))
                    {
                        ParseStatusLike();
                    }
					else if (Command.Equals(Product500Command.GET) || Command.Equals(Product500Command.CAPTURE))
                    {
						// Bodies of 1000 bytes or more are not parsed, so State and Error keep
						// their earlier values.
						if (MsgLength < 1000)
						{
							ParseStatusLike();
						}
                    }
                    else if (Command.Equals(Product500Command.GETPARAM) || Command.Equals(Product500Command.SETPARAM))
                    {
                        ParseParamLike();
                    }

                    //
                    // The message is out of order if the error member of the
                    // response contains "2". Set MsgCorrect accordingly.
                    //
                    if (error.Contains("2"))
                    {
                        // Any '2' in the error text counts, in either part, e.g. "0: 2" as well as
                        // "2: 0".
                        MsgCorrect = false;
                    }
                    else
                    {
                        MsgCorrect = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are only traced, never rethrown. Completed and MsgCorrect stay as
                // they were when the failure happened, e.g. Completed true but MsgCorrect unset
                // after a bad sensor_type.
                MelraviaTrace.TraceInformation("P500ResponseMessage.AddMsgBody: Exception: {0}", e.ToString());
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// This method disposes the instance of the Product500ResponseMessage class
        /// calling the base class dispose method.
        /// </summary>
        /// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
            if (!disposed)
            {
                if (disposing)
                {
                    dataLength = 0;
                    msgCorrect = false;
                    error = "0: 0";
                    sensorType = -1;
                    paramName = null;
                    paramValue = null;
                    state = null;
                    msgLength = 0;
                    completed = false;
                }

                // The body is zeroed and dropped whether or not disposing is true.
                if (msgBody != null)
                {
                    Array.Clear(msgBody, 0, msgBody.Length);
                    msgBody = null;
                }

                base.Dispose(disposing);
            }

            // Set after the block, so repeated calls skip both the clearing and base.Dispose.
            disposed = true;
        }

		#endregion
	}
    #endregion

    #region P500CommandEntry Class

    /// <summary>
    /// Class of a command entry.
    /// </summary>
    public class Product500CommandEntry
    {
        #region fields
        public string commandID;
        public string messageID;
        public string command;
        public DateTime expiration;
        public bool isActive;
        #endregion

        #region Constructor / Destructor
        /// <summary>
        /// Construct a command entry for communicate with P500 Scanner.
        /// </summary>
        public Product500CommandEntry()
        {
            messageID = "";
            command = "";
            commandID = "";
            isActive = true;
            // Without a timeout, the entry is due to expire at the moment it is created.
            expiration = DateTime.Now;
        }



        /// <summary>
        /// Construct a command entry for communicate with P500 Scanner.
        /// </summary>
        /// <param name="msgId">the id of the message sent with the command</param>
        /// <param name="cmd">the command to be sent</param>
        /// <param name="timeout">the timeout value in seconds</param>
        public Product500CommandEntry(string msgId, string cmd, double timeout)
        {
            messageID = msgId;
            command = cmd;
            // The id is the two strings joined with no separator, e.g. "12" and "GET" give
            // "12GET".
            commandID = messageID + command;
            isActive = true;
            // The timeout is in seconds and counts from local time at construction, e.g. 2.5
            // becomes 2500 ms.
            expiration = DateTime.Now.AddMilliseconds(timeout * 1000);
        }



        /// <summary>
        /// Construct a command entry for communicate with P500 Scanner.
        /// </summary>
        /// <param name="ce">previously constructed command entry object</param>
        public Product500CommandEntry(ref Product500CommandEntry ce)
        {
            // This is a field-by-field copy. Afterwards the new entry is independent of ce;
            // changing isActive on one does not touch the other.
            messageID = ce.messageID;
            command = ce.command;
            commandID = ce.commandID;
            expiration = ce.expiration;
            isActive = ce.isActive;
        }
        #endregion
    }

    #endregion
}
