using System;
using System.Net.Sockets;
using System.Management;
using System.Windows.Forms;

namespace SolriDor.Panoramic.SensorController 
{	
	#region Message Definition
	//------------------------------------------------------
	// Class description and properties:
	// This class defines the format for the message passed
	// to the server application. 
	//------------------------------------------------------
	public class SC_Message : MarshalByRefObject, IDisposable
	{
		//set once this instance has been disposed
		private bool disposed = false;

		//string that represents an empty message
		public static string EMPTY_MSG = "00000000000000000000"; 

		//WMI object used to get the volume serial number
		private ManagementObject dsk = new ManagementObject("Win32_LogicalDisk='c:'");

		//string that can be used to identify a message
		private string messageId = "";
		public string MessageId
		{
			get{return messageId;}
			set{messageId = value;}
		}

		//string representing a command string
		private string command = "";
		public string Command
		{
			get	{return command;}
			set {command = value;}
		}
		
		//return the volume serial number
		public string UNIQUE_ID
		{
			get
			{
				try
				{
					// The "0000" prefix is added to whatever serial WMI returns; any failure while
					// reading it, including a missing value, yields EMPTY_MSG instead of an
					// exception.
					return ("0000" + dsk["VolumeSerialNumber"].ToString());
				}
				catch(Exception e)
				{
					return EMPTY_MSG;
				}
			}
		}

		//default constructor
		public SC_Message()
		{
			//assign the volume serial number to the ID
			messageId = UNIQUE_ID;
			// The command is not left empty here; it gets the same identifier as messageId.
			command = UNIQUE_ID;
		}

		//specialized constructor
		public SC_Message(string id, string cmd)
		{
			// Only an empty id falls back to the volume serial; a null id throws here, so callers
			// must pass a string.
			if(id.Length==0)
			{
				messageId = UNIQUE_ID;
			}
			else
			{
				messageId = id;
			}

			command = cmd;


		}

		//specialized constructor
		public SC_Message(string cmd)
		{
			//set the message to the volume serial number
			messageId = UNIQUE_ID;
			command = cmd;
		}

		//specialized copy constructor
		public SC_Message(SC_Message msg)
		{
			//set the messageId to the messageId of the input msg
			messageId = msg.MessageId;

			//set the command to the command of the input msg
			command = msg.command;
		}

		//destructor
		~SC_Message()
		{
			//call the dispose method with false (managed resources are left alone)
			Dispose(false);
		}

		//public disposer and finalize methods
		#region Dispose & Finalize
		//this function disposes of all unmanaged and managed resources
		protected virtual void Dispose(bool disposing)
		{
			//if this call is not already being disposed of
			if(!disposed)
			{
				//if disposing(as opposed to finalize being called by the runtime)
				if(disposing)
				{
					//free the managed objects
					messageId = null;
					command = null;
				}
			}
			//indicate that the cleanup has already completed for this instance
			disposed = true;
		}
		/// <summary>
		/// Safe to call more than once; afterwards MessageId and Command return null.
		/// </summary>
		public void Dispose()
		{
			//Dispose called by the user - clean up managed and unmanaged resources.
			Dispose(true);
			//tell the GC not to call Finalize.
			GC.SuppressFinalize(this);
		}
		#endregion
	}
	#endregion

}
