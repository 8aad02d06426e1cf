/*
 * Hosts an EvvofenNetEventListener over net.tcp on a free loopback port, as the controller does,
 * and connects duplex clients to it. After one client is aborted, a received message and a sent
 * message traced through EvvofenNetEventSource must reach the other client in order as pipe-joined
 * fields. The aborted client must get none.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.ServiceModel;
using Evvofen.Logging.Etw;
using Evvofen.Logging.Etw.Listeners;
using Xunit;

namespace Evvofen.Logging.Tests
{
    /// <summary>
    /// EvvofenNet messages traced through the event source reach the clients of the listener, hosted
    /// as the controller hosts it.
    /// </summary>
    public class EvvofenNetEventListenerTests
    {
        // Starts this run's own event log before any message is traced.
        private readonly string address = LogService.Address;

        /// <summary>
        /// Collects each forwarded alert as one pipe-joined string, leaving out the timestamp, in a
        /// blocking collection that the test thread waits on.
        /// </summary>
        private class Client : IEvvofenNetEventListenerServiceCallback
        {
            public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();
            public IEvvofenNetEventListenerService Channel;

            public void MessageAlert(DateTime dateTime, MessageDirection direction, string source, int objectId, int messageId, int messageNumber, string data)
            {
                Messages.Add(string.Join("|", direction, source, objectId, messageId, messageNumber, data));
            }

            public string Next()
            {
                string message;
                // Fails after 10 seconds instead of hanging when nothing arrives.
                Assert.True(Messages.TryTake(out message, TimeSpan.FromSeconds(10)), "no message forwarded");
                return message;
            }
        }

        private static Client Connect(int port)
        {
            var client = new Client();
            client.Channel = new DuplexChannelFactory<IEvvofenNetEventListenerService>(
                new InstanceContext(client),
                new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://127.0.0.1:" + port + "/EvvofenNet")).CreateChannel();
            client.Channel.Connect();

            // Connect is one-way: trace until the listener forwards, so the client is known to be
            // registered.
            string probe;
            var deadline = DateTime.Now.AddSeconds(10);
            do
            {
                Assert.True(DateTime.Now < deadline, "client not registered");
                // Every connected client gets each probe, so clients that connected earlier
                // collect probes too.
                EvvofenNetEventSource.Write.SentMessage(IPAddress.Loopback, 0, 0, 0, null);
            }
            while (!client.Messages.TryTake(out probe, TimeSpan.FromMilliseconds(200)));
            // Drops probes that were sent before the first one came back, so later reads see only
            // the test's own messages.
            while (client.Messages.TryTake(out probe, TimeSpan.FromMilliseconds(200))) { }
            return client;
        }

        [Fact]
        public void MessagesAreForwardedToClientsAndAFailedClientIsDropped()
        {
            int port = LogService.FreePort();
            var host = new ServiceHost(new EvvofenNetEventListener(), new Uri("net.tcp://127.0.0.1:" + port + "/EvvofenNet"));
            host.AddServiceEndpoint(typeof(IEvvofenNetEventListenerService), new NetTcpBinding(SecurityMode.None), string.Empty);
            host.Open();
            try
            {
                var gone = Connect(port);
                var client = Connect(port);
                ((IClientChannel)gone.Channel).Abort();
                // Clears the probes that reached this client while the second one connected, so
                // the final check sees only what came after the abort.
                while (gone.Messages.TryTake(out _)) { }

                // Data bytes come out as uppercase hex pairs joined by spaces, and an empty array
                // comes out as an empty field.
                EvvofenNetEventSource.Write.ReceivedMessage(IPAddress.Parse("10.1.2.3"), 1, 2, 3, new byte[] { 0x0A, 0xFF });
                EvvofenNetEventSource.Write.SentMessage(IPAddress.Parse("10.1.2.4"), 4, 5, 6, new byte[0]);

                Assert.Equal("Received|10.1.2.3|1|2|3|0A FF", client.Next());
                Assert.Equal("Sent|10.1.2.4|4|5|6|", client.Next());
                Assert.Empty(gone.Messages);
            }
            finally
            {
                // Abort tears the host down at once instead of closing its sessions gracefully.
                host.Abort();
            }
        }
    }
}
