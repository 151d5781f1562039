/*
 * Hosts AgentBehavior on a WebSocket server bound to a free loopback port and connects one client
 * for each test instance. Each test sends a raw text frame and reads the first reply from a queue
 * that the client's message handler fills. Malformed input is expected back as an AgentMessage
 * whose Message is Error and whose Data names the behavior.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Acquisition_Agent.Behaviors;
using Agent.Common;
using Agent.Common.Models;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace Agent.Tests
{
    public class AgentBehaviorTests : IDisposable
    {
        private readonly WebSocketServer _server;
        private readonly WebSocket _client;
        private readonly BlockingCollection<string> _received = new BlockingCollection<string>();

        public AgentBehaviorTests()
        {
            var port = FreePort();
            _server = new WebSocketServer(IPAddress.Loopback, port, false);
            // The initializer sets BehaviorName to the text the theory later looks for in the
            // error's Data.
            _server.AddWebSocketService<AgentBehavior>("/Agent", behavior => behavior.BehaviorName = "AgentBehavior");
            _server.Start();
            _client = new WebSocket($"ws://127.0.0.1:{port}/Agent");
            _client.OnMessage += (sender, e) => _received.Add(e.Data);
            _client.Connect();
        }

        public void Dispose()
        {
            _client.Close();
            _server.Stop();
        }

        [Theory]
        [InlineData("not json")]
        [InlineData("{\"Data\":\"x\"}")]
        [InlineData("{\"Message\":\"Unknown\"}")]
        public void MalformedMessageIsAnsweredWithAnError(string message)
        {
            var answer = Ask(message);

            Assert.Equal("Error", answer.Message);
            Assert.Contains("AgentBehavior", answer.Data);
        }

        private AgentMessage Ask(string message)
        {
            _client.Send(message);
            // TryTake waits at most ten seconds, so a behavior that never answers fails with "no
            // answer" instead of blocking the run.
            Assert.True(_received.TryTake(out var answer, TimeSpan.FromSeconds(10)), "no answer");
            return MessageBroker.Deserialize<AgentMessage>(answer);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
