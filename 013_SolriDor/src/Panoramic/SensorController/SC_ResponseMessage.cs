/*
 * Collects a sensor controller response body that can arrive in several chunks and, once the
 * expected byte count is reached, reads it as ASCII lines of KEY=value. AddMsgBody appends each
 * chunk at the current MsgLength offset into a buffer sized from DataLength. When MsgLength equals
 * DataLength it sets Completed and dispatches on Command to one of three parsers. Those parsers
 * fill State, Error, SensorType, ParamName/ParamValue or RemoteTimestamp, and MsgCorrect is then
 * derived from Error. DataLength must be set, normally by the three-argument constructor, before
 * the first chunk, because both the buffer size and the completion test depend on it.
 */
using System;
using System.Text;
using SolriDor.Common;

namespace SolriDor.Panoramic.SensorController
{
   public class SC_ResponseMessage : SC_Message
   {
      private bool disposed;

      /// <summary>
      /// Expected total body length in bytes; zero means AddMsgBody never marks the message
      /// complete.
      /// </summary>
      private int dataLength = 0;

      private bool msgCorrect = false;

      private string state = "";
      private string paramName = "";
      private string paramValue = "";

      /// <summary>
      /// Stays -1 unless a SENSOR= line is parsed.
      /// </summary>
      private int sensorType = -1;
      /// <summary>
      /// The default contains no '2', so a completed body without an ERR= line yields MsgCorrect
      /// true.
      /// </summary>
      private string error = "0: 0";

      /// <summary>
      /// Filled only from a TIMESTAMP= line by ParseHeartbitLike; the local timestamp is never set
      /// in this class.
      /// </summary>
      private long remoteTimestamp = 0;
      private long localTimestamp = 0;

      /// <summary>
      /// Bytes received so far, which is also the write offset for the next chunk in AddMsgBody.
      /// </summary>
      private int msgLength = 0;
      private byte[] msgBody;
      private bool completed = false;
      /// <summary>
      /// Only stored here and carried over by the copy constructor.
      /// </summary>
      private int progeressChunk;

      public int DataLength
      {
         get
         {
            return dataLength;
         }
         set
         {
            dataLength = value;
         }
      }
      public bool MsgCorrect
      {
         get
         {
            return msgCorrect;
         }
         set
         {
            msgCorrect = value;
         }
      }
      public string State
      {
         get
         {
            return state;
         }
         set
         {
            state = value;
         }
      }
      public string ParamName
      {
         get
         {
            return paramName;
         }
         set
         {
            paramName = value;
         }
      }
      public string ParamValue
      {
         get
         {
            return paramValue;
         }
         set
         {
            paramValue = value;
         }
      }
      public int SensorType
      {
         get
         {
            return sensorType;
         }
         set
         {
            sensorType = value;
         }
      }

      public long RemoteTimestamp
      {
         get
         {
            return remoteTimestamp;
         }
         set
         {
            remoteTimestamp = value;
         }
      }
      public long LocalTimestamp
      {
         get
         {
            return localTimestamp;
         }
         set
         {
            localTimestamp = value;
         }
      }

      public string Error
      {
         get
         {
            return error;
         }
         set
         {
            error = value;
         }
      }
      public int MsgLength
      {
         get
         {
            return msgLength;
         }
         set
         {
            msgLength = value;
         }
      }
      /// <summary>
      /// The setter copies bytes into the existing buffer rather than replacing it, allocating only
      /// when no buffer exists yet; null is ignored, and a value longer than an existing buffer
      /// makes Array.Copy throw.
      /// </summary>
      public byte[] MsgBody
      {
         get
         {
            return msgBody;
         }
         set
         {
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
      public bool Completed
      {
         get
         {
            return completed;
         }
         set
         {
            completed = value;
         }
      }

      public int ProgressChunk
      {
         get
         {
            return progeressChunk;
         }
         set
         {
            progeressChunk = value;
         }
      }

      public SC_ResponseMessage() { }

      /// <summary>
      /// MsgBody goes through the setter, so the copy gets its own byte array; a null source body
      /// leaves it null.
      /// </summary>
      public SC_ResponseMessage(SC_ResponseMessage rspMsg)
      {
         this.MessageId = rspMsg.MessageId;
         this.Command = rspMsg.Command;
         this.DataLength = rspMsg.DataLength;
         this.MsgCorrect = rspMsg.MsgCorrect;
         this.Error = rspMsg.Error;
         this.SensorType = rspMsg.SensorType;
         this.ParamName = rspMsg.ParamName;
         this.ParamValue = rspMsg.ParamValue;
         this.State = rspMsg.State;
         this.MsgBody = rspMsg.MsgBody;
         this.MsgLength = rspMsg.MsgLength;
         this.Completed = rspMsg.Completed;
         this.LocalTimestamp = rspMsg.LocalTimestamp;
         this.RemoteTimestamp = rspMsg.RemoteTimestamp;
         this.ProgressChunk = rspMsg.ProgressChunk;
      }

      /// <summary>
      /// len becomes DataLength, the byte count at which AddMsgBody treats the body as complete.
      /// </summary>
      public SC_ResponseMessage(string msgId,
                            string cmd,
                            int len)
         : base(msgId, cmd)
      {
         DataLength = len;
      }

      /// <summary>
      /// Splits the ASCII text on CR and LF, then reads lines in order until one matches no known
      /// key. Example: "STATE=IDLE\r\nERR=0\r\nTIMESTAMP=123\r\n" gives state "IDLE", error "0" and
      /// remoteTimestamp 123.
      /// </summary>
      public void ParseHeartbitLike()
      {
         char[] msgDelimiters = { P500MessageDelimiter.CR, P500MessageDelimiter.LF };
         int startIndex = 0;
         string srcStr = Encoding.ASCII.GetString(msgBody, 0, DataLength);

        
         // RemoveEmptyEntries keeps the empty string between CR and LF from becoming a line that
         // would hit the break below.
         string[] messages = srcStr.Split(msgDelimiters,
                                       StringSplitOptions.RemoveEmptyEntries);

         foreach (string item in messages)
         {
            if (item.StartsWith(P500ResponseHeader.STATE))
            {
               // Each header ends in '=', so IndexOf finds that first '=' and the value is the
               // trimmed remainder.
               startIndex = item.IndexOf(P500MessageDelimiter.EQUAL);
               state = item.Substring(startIndex + 1).Trim();
            }

            else if (item.StartsWith(P500ResponseHeader.ERROR))
            {
               startIndex = item.IndexOf(P500MessageDelimiter.EQUAL);
               error = item.Substring(startIndex + 1).Trim();
            }

            else if (item.StartsWith(P500ResponseHeader.SENSOR))
            {
               startIndex = item.IndexOf(P500MessageDelimiter.EQUAL);
               // A non-numeric value throws FormatException, which AddMsgBody catches, leaving
               // later lines unparsed.
               sensorType = Convert.ToInt32(item.Substring(startIndex + 1).Trim());
            }

            else if (item.StartsWith(P500ResponseHeader.AEC))
            {
               startIndex = item.IndexOf(P500MessageDelimiter.EQUAL);
               string value = item.Substring(startIndex + 1).Trim();
               // The name stored is the header constant itself, "AEC=", including its equals sign.
               paramName = P500ResponseHeader.AEC;
               paramValue = value;
            }

            else if (item.StartsWith(P500ResponseHeader.TIMESTAMP))
            {
               startIndex = item.IndexOf(P500MessageDelimiter.EQUAL);
               string value = item.Substring(startIndex + 1).Trim();
               remoteTimestamp = Convert.ToInt64(value);
            }
            else
            {
               // Reading stops at the first unrecognised line, so known keys after it are ignored.
               break;
            }
         }
      }
      /// <summary>
      /// Same line scheme as ParseHeartbitLike, but only STATE, ERR and SENSOR lines are
      /// recognised.
      /// </summary>
      public void ParseStatusLike()
      {
         char[] msgDelimiters = { P500MessageDelimiter.CR, P500MessageDelimiter.LF };
         int startIndex = 0;
         string srcStr
             = Encoding.ASCII.GetString(msgBody, 0, DataLength);
         string[] messages = srcStr.Split(msgDelimiters,
                                       StringSplitOptions.RemoveEmptyEntries);

         foreach (string item in messages)
         {
            if (item.StartsWith(P500ResponseHeader.STATE))
            {
               startIndex = item.IndexOf(P500MessageDelimiter.EQUAL);
               state = item.Substring(startIndex + 1).Trim();
            }
            else if (item.StartsWith(P500ResponseHeader.ERROR))
            {
               startIndex = item.IndexOf(P500MessageDelimiter.EQUAL);
               error = item.Substring(startIndex + 1).Trim();
            }
            else if (item.StartsWith(P500ResponseHeader.SENSOR))
            {
               startIndex = item.IndexOf(P500MessageDelimiter.EQUAL);
               sensorType = Convert.ToInt32(item.Substring(startIndex + 1).Trim());
            }
            else
            {
               break;
            }
         }

      }
      public void ParseParamLike()
      {
         char[] msgDelimiters = { P500MessageDelimiter.CR, P500MessageDelimiter.LF };
         int startIndex = 0;
         string srcStr = Encoding.ASCII.GetString(msgBody, 0, DataLength);
         
         // Any ERR= text anywhere in the body makes this a status-style reply, so NAME/VALUE lines
         // are not read.
         if (srcStr.Contains(P500ResponseHeader.ERROR))
         {
            ParseStatusLike();
            return;
         }
         string[] messages = srcStr.Split(msgDelimiters,
                                       StringSplitOptions.RemoveEmptyEntries);

         foreach (string item in messages)
         {
            if (item.StartsWith(P500ResponseHeader.NAME))
            {
               startIndex = item.IndexOf(P500MessageDelimiter.EQUAL);
               paramName = item.Substring(startIndex + 1).Trim();
            }
            else if (item.StartsWith(P500ResponseHeader.VALUE))
            {
               startIndex = item.IndexOf(P500MessageDelimiter.EQUAL);
               paramValue = item.Substring(startIndex + 1).Trim();
            }
            else
            {
               break;
            }
         }
      }

      /// <summary>
      /// Copies size bytes from msgSrcBody starting at offs. Example with DataLength 10: a 4-byte
      /// chunk sets MsgLength to 4, then a 6-byte chunk brings it to 10 and triggers parsing.
      /// </summary>
      public void AddMsgBody(byte[] msgSrcBody, int size, int offs)
      {
         try
         {
            if (size > 0)
            {
               if (msgBody == null)
               {
                  // The buffer has room for exactly DataLength bytes; a chunk that would overflow
                  // it makes Array.Copy throw, and the exception is caught below with MsgLength
                  // unchanged.
                  msgBody = new byte[this.dataLength];
               }

               Array.Copy(msgSrcBody, offs, msgBody, this.MsgLength, size);
               MsgLength += size;
            }

            // The check also runs when size is 0, so a further call on a completed message parses
            // the body again.
            if ((this.DataLength != 0) && (this.DataLength == this.MsgLength))
            {
               this.Completed = true;

               if (this.Command.Equals(SCCommand.HEARTBEAT))
               {
                  ParseHeartbitLike();
               }
               else if (this.Command.Equals(SCCommand.STATUS) ||
                        this.Command.Equals(SCCommand.CLOSE))
               {
                  ParseStatusLike();
               }
               else if (this.Command.Equals(SCCommand.GET) ||
                        this.Command.Equals(SCCommand.CAPTURE))
               {
                  // A GET or CAPTURE body of 1000 bytes or more is left unparsed, so State, Error
                  // and SensorType keep their previous values.
                  if (MsgLength < 1000)
                  {
                     ParseStatusLike();
                  }
               }
               else if (this.Command.Equals(SCCommand.GETPARAM) ||
                        this.Command.Equals(SCCommand.SETPARAM))
               {
                  ParseParamLike();
               }

               // Any '2' character anywhere in the error text counts as a failure, e.g. both "2:
               // 5" and "12" give MsgCorrect false.
               if (error.Contains("2"))
               {
                  MsgCorrect = false;
               }
               else
               {
                  MsgCorrect = true;
               }
            }
         }
         catch (Exception ex)
         {            
            // Exceptions are only traced, so Completed can be true while fields are partly parsed
            // and MsgCorrect keeps its earlier value.
            MelraviaTrace.TraceInformation("P500ResponseMessage.AddMsgBody: Exception: {0}", new object[]{ex.ToString()});
         }
      }
   }
}
