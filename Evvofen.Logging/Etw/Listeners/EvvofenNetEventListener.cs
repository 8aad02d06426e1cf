using Microsoft.Diagnostics.Tracing;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Evvofen.Logging.Etw.Listeners
{
    /// <summary>
    /// One shared instance with single concurrency means WCF runs Connect and Disconnect one call
    /// at a time. OnEventWritten runs on the event source's thread outside that guarantee, so every
    /// use of the client list holds its lock.
    /// </summary>
    [ServiceBehavior(
        ConcurrencyMode = ConcurrencyMode.Single,
        InstanceContextMode = InstanceContextMode.Single,
        IncludeExceptionDetailInFaults = true)]
    public class EvvofenNetEventListener : EventListener, IEvvofenNetEventListenerService
    {
        /// <summary>
        /// Callback channels from Connect; a client is removed by Disconnect or by failing a
        /// forward.
        /// </summary>
        private readonly List<IEvvofenNetEventListenerServiceCallback> clients =
            new List<IEvvofenNetEventListenerServiceCallback>();

        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            // Only this source is enabled; all of its events at every level reach OnEventWritten.
            if (EvvofenNetEventSource.EvvofenNetEventSourceName.Equals(eventSource.Name))
            {
                EnableEvents(eventSource, EventLevel.Verbose);
            }
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            //Early-out if no services are listening
            if (clients.Count == 0)
                return;

            //Grab current time
            DateTime dateTime = DateTime.Now;
            //Determine direction
            MessageDirection direction;
            // Only the received and sent message ids are mapped; any other id from the source throws.
            switch (eventData.EventId)
            {
                case EvvofenNetEventSource.ReceivedMessageEventId:
                    direction = MessageDirection.Received;
                    break;

                case EvvofenNetEventSource.SentMessageEventId:
                    direction = MessageDirection.Sent;
                    break;

                default:
                    throw new NotImplementedException("Unknown ETW event!");
            }
            //Forward to all clients
            lock (clients)
            for (int i = 0; i < clients.Count; i++)
            {
                try
                {
                    // The payload order must match the source's event signature: a string, three
                    // Int32 values, then a string.
                    clients[i].MessageAlert(
                        dateTime,
                        direction,
                        (String)eventData.Payload[0],
                        (Int32)eventData.Payload[1],
                        (Int32)eventData.Payload[2],
                        (Int32)eventData.Payload[3],
                        (String)eventData.Payload[4]);
                }
                catch (Exception)
                {
                    //Remove client if it throws an exception
                    clients.RemoveAt(i--);
                }
            }
        }

        public void Connect()
        {
            // Connect opens the session, so the callback channel identifies this client for the
            // life of the session.
            IEvvofenNetEventListenerServiceCallback receivedClient =
                OperationContext.Current.GetCallbackChannel<IEvvofenNetEventListenerServiceCallback>();
            lock (clients) clients.Add(receivedClient);
        }

        public void Disconnect()
        {
            IEvvofenNetEventListenerServiceCallback receivedClient =
                OperationContext.Current.GetCallbackChannel<IEvvofenNetEventListenerServiceCallback>();
            // Removal depends on GetCallbackChannel returning an equal channel to the one added in
            // Connect.
            lock (clients) clients.Remove(receivedClient);
        }
    }
}
