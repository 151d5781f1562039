/*
 * Event data that carries a DeviceMessage to handlers. It either wraps an existing message or
 * builds a new one from a command and a parameter name, optionally with a value; the parameterless
 * form leaves SrvMessage null.
 */
using System;

namespace SolriDor
{
	public class DeviceMessageArgs : EventArgs
	{
		private DeviceMessage serviceMessage;

		public DeviceMessage SrvMessage
		{
			get {return this.serviceMessage;}
			set {this.serviceMessage = value;}
		}

		public DeviceMessageArgs()
		{
		}

		/// <summary>
		/// Stores the reference given without copying, so handlers see the same message object the
		/// caller holds.
		/// </summary>
		public DeviceMessageArgs(DeviceMessage sm)
		{
			this.serviceMessage = sm;
		}

		public DeviceMessageArgs(String command, String paramName)
		{
			this.serviceMessage = new DeviceMessage();
			this.serviceMessage.Command = command;
			this.serviceMessage.ParamName = paramName;
		}

		public DeviceMessageArgs(String command, String paramName, String paramValue)
		{
			this.serviceMessage = new DeviceMessage();
			this.serviceMessage.Command = command;
			this.serviceMessage.ParamName = paramName;
			this.serviceMessage.ParamValue = paramValue;
		}
	}
}
