/*
 * Holds one device command or reply as a mutable record: command, parameter name and value,
 * status, a correctness flag, image-transfer flags with two lengths, an image, an id, text and two
 * timestamps. The class derives from MarshalByRefObject and overrides InitializeLifetimeService to
 * return null, so a .NET Remoting proxy to it gets no lease and does not expire on a timeout. The
 * copy constructor gives the copy its own PDSImage built from the source's image. Dispose releases
 * that image and, on the explicit path only, clears the other fields.
 */
using System;
using SolriDor.Filters;

namespace SolriDor
{
	/// <summary>
	/// Summary description for DeviceMessage.
	/// </summary>
	[Serializable]
	public class DeviceMessage : MarshalByRefObject, IDisposable
	{
		public String Command
		{
			get {return this.command;}
			set {this.command = value;}
		}

		public String ParamName
		{
			get {return this.paramName;}
			set {this.paramName = value;}
		}

		public String ParamValue
		{
			get {return this.paramValue;}
			set {this.paramValue = value;}
		}

		public DeviceStatusType Status
		{
			get {return this.status;}
			set {this.status = value;}
		}

		public bool IsCorrect
		{
			get {return this.isCorrect;}
			set {this.isCorrect = value;}
		}

		public bool IsImage
		{
			get {return this.isImage;}
			set {this.isImage = value;}
		}

		public bool IsImageCompleted
		{
			get {return this.isImageCompleted;}
			set {this.isImageCompleted = value;}
		}

		public int DataLength
		{
			get {return this.dataLength;}
			set {this.dataLength = value;}
		}

		public int CurrentLength
		{
			get {return this.currentLength;}
			set {this.currentLength = value;}
		}

		public PDSImage PdsImage
		{
			get {return this.pdsImage;}
			set {this.pdsImage = value;}
		}

		public String MessageId
		{
			get {return this.messageId;}
			set {this.messageId = value;}
		}

		public String Text
		{
			get {return this.text;}
			set {this.text = value;}
		}

		public long RemoteTimestamp
		{
			get {return this.remoteTimestamp;}
			set {this.remoteTimestamp = value;}
		}

		public long LocalTimestamp
		{
			get {return this.localTimestamp;}
			set {this.localTimestamp = value;}
		}

		/// <summary>
		/// String fields start as empty strings, so a new message returns no null from these
		/// getters; after Dispose(true) they become null.
		/// </summary>
		private String command = "";
		private String paramName = "";
		private String paramValue = "";
		private DeviceStatusType status = DeviceStatusType.NOT_READY;
		private bool isCorrect = true;

		private bool isImage = false;
		private bool isImageCompleted = false; // for long transactions
		private int dataLength = 0;
		private int currentLength = 0;

		/// <summary>
		/// Every message owns a PDSImage from construction, and Dispose releases it.
		/// </summary>
		private PDSImage pdsImage = new PDSImage();

		[System.ComponentModel.Browsable(false)]
		private String messageId = "";
		private String text = "";
		private long remoteTimestamp;
		private long localTimestamp;

		private bool disposed = false;

		public DeviceMessage()
		{
		}

		/// <summary>
		/// Copies every property except LocalTimestamp, which stays 0 in the copy. The image is
		/// rebuilt with the PDSImage copy constructor rather than assigned, so the two messages do
		/// not hold the same PdsImage reference. A null msg throws NullReferenceException on the
		/// first read.
		/// </summary>
		public DeviceMessage(DeviceMessage msg)
		{
			Command = msg.Command;
			Status = msg.Status;
			Text = msg.Text;
            RemoteTimestamp = msg.RemoteTimestamp;
			IsCorrect = msg.IsCorrect;

			IsImage = msg.IsImage;
			IsImageCompleted = msg.IsImageCompleted;
			MessageId = msg.MessageId;
			CurrentLength = msg.CurrentLength;
			DataLength = msg.DataLength;

			PdsImage = new PDSImage(msg.PdsImage);
            ParamValue = msg.ParamValue;
            ParamName = msg.paramName;
		}

		public override object InitializeLifetimeService() 
		{
			return null;
		}

		// Use C# destructor syntax for finalization code.
		// This destructor will run only if the Dispose method 
		// does not get called.
        ~DeviceMessage()
        {
            Dispose(false);
        }

		/// <summary>
		/// A second call does nothing because of the disposed check. From the finalizer (disposing
		/// false) only the image is released; the string, status and flag fields are reset only on
		/// the Dispose() path.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if(!this.disposed)
			{
				if(disposing)
				{
					// Release any managed objects. 
					this.command = null;
					this.paramName = null;
					this.paramValue = null;
					this.status = DeviceStatusType.NOT_READY;
					this.isCorrect = true;

					this.isImage = false;
					this.isImageCompleted = false;
					this.dataLength = 0;
					this.currentLength = 0;
					this.messageId = null;
					this.text = null;
				}

				if(this.pdsImage != null)
				{
					this.pdsImage.Dispose();
					this.pdsImage = null;
				}
			}
			this.disposed = true;
		}

		public void Dispose()
		{
			this.Dispose(true);
			// This object will be cleaned up by the Dispose method. 
			// Therefore, you should call GC.SupressFinalize to 
			// take this object off the finalization queue 
			// and prevent finalization code for this object 
			// from executing a second time.
			GC.SuppressFinalize(this);
		}
	}
}
