/*
 * Holds one pending command: a message ID and command text, an ID made by joining them, an active
 * flag and a local-time expiry.
 */
using System;

namespace SolriDor.Panoramic.SensorController {
    public class SC_CommandEntry
    {
        public string commandID;
        public string messageID;
        public string command;
        public DateTime expiration;   // holds expiration date
        public bool isActive;
        public SC_CommandEntry()
        {
            messageID = command = commandID = "";
            isActive = true;
            expiration = DateTime.Now;
        }
        public SC_CommandEntry(string msgId, string cmd, double timeout)
        {
            messageID = msgId;
            command = cmd;
            commandID = messageID + command;
            isActive = true;
            // The timeout is in seconds and is converted to milliseconds. For example, 2.5 becomes
            // 2500 ms, so the entry expires 2.5 seconds after it is constructed.
            expiration = DateTime.Now.AddMilliseconds(timeout*1000);
        }
        /// <summary>
        /// Copies each field of ce into a new, separate entry.
        /// </summary>
        public SC_CommandEntry(ref SC_CommandEntry ce)
        {
            messageID = ce.messageID;
            command = ce.command;
            commandID = ce.commandID;
            expiration = ce.expiration;
            isActive = ce.isActive;
        }
    }
}
