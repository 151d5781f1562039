using System;
using System.IO;
using System.Collections;

namespace SolriDor.Common
{
	/// <summary>
	/// MultiStream is a Stream that can redirect Read and Write methods to 
	/// any number of substreams.
	/// </summary>
	public class MultiStream : Stream, IDisposable
	{
		bool dispose_on_release = false;
		ArrayList streams = new ArrayList ();
		int current_index = -1;
		long position = 0;
		static bool debug = false;
		
		/// <summary>
		/// Returns new empty instance of MultiStream.
		/// </summary>
		public MultiStream ()
		{
		}

		/// <summary>
		/// Returns instance of MultiStream initialized with one provided stream.
		/// </summary>
		public MultiStream (Stream stream)
		{
			try
			{
				AddStream (stream);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns instance of MultiStream initialized with specified streams.
		/// </summary>
		public MultiStream (Stream[] streams)
		{
			try
			{
				foreach (Stream stream in streams)
					AddStream (stream);
			}
			catch (Exception)
			{
			}
		}

		//
		// Stream methods
		//
		
		/// <summary>
		/// Implements a Stream.CanRead delegate.
		/// </summary>
		public override bool CanRead {
			get {
				return true;
			}
		}

		/// <summary>
		/// Implements a Stream.CanSeek delegate.
		/// </summary>
		public override bool CanSeek {
			get {
				return false;
			}
		}

		/// <summary>
		/// Implements a Stream.CanWrite delegate.
		/// </summary>
		public override bool CanWrite {
			get {
				return true;
			}
		}

		/// <summary>
		/// Implements a Stream.Length delegate.
		/// </summary>
		public override long Length {
			get {
				long length = 0;
				lock (this)
				{
					try
					{
						foreach (Stream stream in streams)
						{
							length += stream.Length;
						}
					}
					catch (EndOfStreamException)
					{
					}
				}
				return length;
			}
		}

		/// <summary>
		/// Implements a Stream.Position delegate.
		/// </summary>
		public override long Position {
			get {
				lock (this)
				{
					return position;
				}
			}
			set {
				throw new NotSupportedException ("Cannot change the length of this Stream");
			}
		}

		/// <summary>
		/// Implements a Stream.Flush delegate.
		/// </summary>
		public override void Flush ()
		{
		}

		/// <summary>
		/// Implements a Stream.Seek delegate.
		/// </summary>
		public override long Seek (long p, SeekOrigin o)
		{
			throw new NotSupportedException ("Cannot change the length of this Stream");
		}
		
		/// <summary>
		/// Implements a Stream.SetLength delegate.
		/// </summary>
		public  override void SetLength (long value)
		{
			throw new NotSupportedException ("Cannot change the length of this Stream");
		}

		/// <summary>
		/// Implements a Stream.Read delegate.  Read method will redirect 
		/// call to a current Stream.
		/// </summary>
		public override int Read (Byte[] output, int offset, int read_count)
		{
			int result = 0;
			Stream current;

			lock (this)
			{
				if (offset < 0)
					throw new ArgumentOutOfRangeException ("offset", offset
										, "Reading backwards not allowed");

				if (read_count < 0)
					throw new ArgumentOutOfRangeException ("count", read_count
										, "Reading backwards not allowed");
				if (streams.Count <= 0)
					return 0;

				try
				{
					current = Current;

					while (current != null) {
						result += current.Read (output, offset + result,
						read_count - result);
						if (result >= read_count)
							break;

						current = NextStream ();
					}
			
					position += result;
				}
				catch (Exception)
				{
					throw;
				}
			}
			return result;
		}

		/// <summary>
		/// Implements a Stream.Write delegate.  Write method adds the 
		/// specified buffer segment to the list of substreams as a new stream.
		/// </summary>
		public override void Write (Byte [] buffer, int offset, int count)
		{
			MemoryStream ms = new MemoryStream (buffer, offset, count);
			AddStream (ms);
		}
		
		/// <summary>
		/// Implements a Stream.WriteByte delegate.
		/// </summary>
		public override void WriteByte (byte value)
		{
			byte [] buff = new byte [] { value };
			Write (buff, 0, buff.Length);
		}

		/// <summary>
		/// Writes the specified data stream to this stream. This method is 
		/// convenient for avoiding buffer allocation issues.
		/// </summary>
		public void Write (Stream stream)
		{
			AddStream (stream);
		}
		
		/// <summary>
		/// Helper Stream release method.
		/// </summary>
		public void Release ()
		{
			lock (this)
			{
				if (streams.Count == 0)
					return;

				Stream current = current_index == -1 ? null : (Stream) streams [current_index];
				while (streams.Count > 0) {
					Stream stream = (Stream) streams [0];
					if (current == stream)
						break;
					streams.RemoveAt (0);
					position -= stream.Length;
					if (dispose_on_release)
						stream.Dispose ();
				}

				if (current_index != -1)
					current_index = 0;
			}
		}
		
		/// <summary>
		/// Get/Set on release dispose behaviour for all substreams.
		/// </summary>
		public bool DisposeOnRelease {
			get {
				return dispose_on_release;
			}
			set {
				dispose_on_release = value;
			}
		}

		#region Stream initialization and management

		~MultiStream ()
		{
			Dispose (false);
		}

		/// <summary>
		/// Calls implemented Stream.Dispose (bool) method.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			try
			{
				Current = null;
			
				if (!disposing)
					dispose_on_release = false;

				Release ();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Explicit Dispose implementation.
		/// </summary>
		public void Dispose ()
		{
			try
			{;
				GC.SuppressFinalize (this);
				Dispose (true);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Adds new stream to internal list of streams.
		/// </summary>
		private void AddStream (Stream stream)
		{
			lock (this)
			{
				streams.Add (stream);
				if (current_index == -1)
					current_index = streams.Count - 1;
			}
		}

		/// <summary>
		/// Gets the current stream.
		/// </summary>
		private Stream Current {
			get {
				lock (this)
				{
					if (current_index == -1)
					{
						if (Position == 0)
							return NextStream ();
						else
							return null;
					}

					return (Stream) streams [current_index];
				}
			}
			set {
				lock (this)
				{
					if (value != null && value != Stream.Null)
						current_index = streams.IndexOf (value);
					else
						current_index = -1;
				}
			}
		}

		/// <summary>
		/// Gets next substream in the list of substreams.
		/// </summary>
		private Stream NextStream ()
		{
			lock (this)
			{
				current_index++;
				if (current_index > (streams.Count - 1))
				{
					current_index = -1;
					return null;
				}
			
				return (Stream) streams [current_index];
			}
		}
		#endregion
	}
}
