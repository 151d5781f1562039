using System;

using System.Management;
using SolriDor.Common;
using SolriDor.Filters;

namespace SolriDor.Product500
{
	/// <summary>
	/// Summary description for Product500Message.
	/// </summary>
	public class Product500Message : MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// Empty message
		/// </summary>
		public static string EMPTY_MSG = "00000000000000000000";

		/// <summary>
		/// The disk object
		/// </summary>
        private ManagementObject dsk = new ManagementObject("Win32_LogicalDisk='c:'");
		/// <summary>
		/// The HDD serial Number as the id of each command
		/// </summary>
		public string UNIQUE_ID
		{
		    get
			{ 
				try
				{
					// The volume serial number of drive C, prefixed with four zeros, serves as the
					// id. Each read queries WMI again, so the parameterless constructor makes two
					// queries.
					return "0000" + dsk["VolumeSerialNumber"].ToString();
				}
				catch (Exception)
				{
					// Any WMI failure falls back to EMPTY_MSG, so this getter never throws.
					return EMPTY_MSG;
				}
			}
		}

		private string messageId = "";
	    /// <summary>
	    /// the Id of this session
	    /// </summary> 
		public string MessageId
		{
			get {return messageId;}
			set {messageId = value;}
		}

		private string command = "";
		/// <summary>
		/// the command of this session
		/// </summary>
		public string Command
		{
			get {return command;}
			set {command = value;}
		}
		
		private bool disposed = false;
	 
		/// <summary>
		/// 
		/// </summary>
		public Product500Message()
		{
	 
			messageId = UNIQUE_ID;
			command = UNIQUE_ID;
	     }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="id"></param>
		/// <param name="cmd"></param>
		public Product500Message(string id, string cmd)
		{
			// An empty id falls back to UNIQUE_ID. A null id throws here instead.
			if (id.Length == 0) 
			{
				messageId = UNIQUE_ID;
			}
			else 
			{
				messageId = id;
			}
			command = cmd;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="cmd">Command</param>
		public Product500Message(string cmd) 
		{
			messageId = UNIQUE_ID;
			command = cmd;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="msg"></param>
		public Product500Message(Product500Message msg)
		{
			messageId = msg.MessageId;
			// The copy keeps the source's id, so both messages carry the same id.
			command = msg.command;
		}

		~Product500Message()      
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		/// <summary>
		/// Dispose 
		/// </summary>
		/// <param name="disposing">Called from interface</param>
		protected virtual void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if(!this.disposed)
			{
				if (disposing)
				{
					messageId = null;
					command = null;
				}
			}
			// Clearing the fields happens only on the explicit Dispose path. The finalizer path
			// only sets this flag.
			this.disposed = true;
		}

		/// <summary>
		/// Dispose the object
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}
	}
}
