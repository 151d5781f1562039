using System;
using Agent.Common.Models;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Agent.Common.Behaviors
{
    /// <summary>
    /// A WebSocket endpoint that speaks AgentMessages: each text frame is logged and parsed, then
    /// handed to OnMessage(AgentMessage); a frame that is no AgentMessage, and any failure while
    /// handling one, is answered with an "Error" message.
    /// </summary>
    public abstract class LoggedBehavior : WebSocketBehavior
    {
        public string BehaviorName { get; set; }

        protected override void OnOpen()
        {
            MessageBroker.Logger?.LogInfo($"{BehaviorName} session opened.");
        }

        protected override void OnClose(CloseEventArgs e)
        {
            MessageBroker.Logger?.LogInfo($"{BehaviorName} session closed. Code: {e.Code} Reason: {e.Reason}");
        }

        protected override void OnError(ErrorEventArgs e)
        {
            MessageBroker.Logger?.LogError($"{BehaviorName} error: {e.Message} {e.Exception}");
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsBinary)
            {
                try
                {
                    OnBinary(e.RawData);
                }
                catch (Exception exception)
                {
                    Error($"An error occurred handling binary data in {BehaviorName}.", exception);
                }

                return;
            }

            MessageBroker.Logger?.LogInfo($"{BehaviorName} received: {e.Data}");

            AgentMessage agentMessage;
            try
            {
                agentMessage = MessageBroker.Deserialize<AgentMessage>(e.Data);
            }
            catch (Exception exception)
            {
                Error($"Invalid message received by {BehaviorName}.", exception);
                return;
            }

            if (agentMessage == null || string.IsNullOrEmpty(agentMessage.Message))
            {
                Error($"Invalid message received by {BehaviorName}.");
                return;
            }

            try
            {
                OnMessage(agentMessage);
            }
            catch (Exception exception)
            {
                Error($"An error occurred handling {agentMessage.Message} in {BehaviorName}.", exception);
            }
        }

        protected virtual void OnMessage(AgentMessage agentMessage)
        {
        }

        /// <summary>
        /// A binary frame; only endpoints that take files from the browser accept one.
        /// </summary>
        protected virtual void OnBinary(byte[] data)
        {
            Error($"{BehaviorName} does not take binary data.");
        }

        protected void SendAgentMessage(string message)
        {
            SendAgentMessage(message, null);
        }

        /// <summary>
        /// Sends {"Message": message, "Data": data as JSON}; a string is sent as it is. A closed
        /// session drops the message.
        /// </summary>
        protected void SendAgentMessage(string message, object data)
        {
            var agentMessage = new AgentMessage
            {
                Message = message,
                Data = data == null ? null : data as string ?? MessageBroker.Serialize(data)
            };
            var json = MessageBroker.Serialize(agentMessage);
            MessageBroker.Logger?.LogInfo($"{BehaviorName} sent: {json}");

            SendText(json);
        }

        protected void SendBinary(byte[] data)
        {
            if (State == WebSocketState.Open)
            {
                Send(data);
            }
        }

        protected void Error(string message)
        {
            Error(message, null);
        }

        /// <summary>
        /// Logs the error and tells the browser with an "Error" message whose data is the text
        /// (and the exception's message, when there is one).
        /// </summary>
        protected void Error(string message, Exception exception)
        {
            MessageBroker.Logger?.LogError(message);
            if (exception != null)
            {
                MessageBroker.Logger?.LogError(exception);
            }

            SendAgentMessage(AgentMessageType.Error, exception == null ? message : $"{message} {exception.Message}");
        }

        private void SendText(string json)
        {
            if (State == WebSocketState.Open)
            {
                Send(json);
            }
        }
    }
}
