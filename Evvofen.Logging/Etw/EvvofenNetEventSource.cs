using System;
using Microsoft.Diagnostics.Tracing;
using System.Net;
using System.Text;

namespace Evvofen.Logging.Etw
{
    /// <summary>
    /// Low level ETW tracing of messages sent over EvvofenNet.dll.  This is intended for debugging only.
    /// 
    /// To enable EvvofenNetEventSource events manually add the event source name (EVVOFENEtwLoggingUtils.EvvofenNetEventSourceName = "EVVOFENAudio-EN54-EVVOFENNet")
    /// to the config file e.g.
    ///    "EventSources": [{"Name": "EVVOFENAudio-EN54-EVVOFENNet"}].
    /// NB the config file is case sensitive!
    /// 
    /// Realtime events may then be manually captured in UTF8 format by running the following in an elevated PowerShell command window:
    ///    logman create trace EvvofenNetMessages -p EVVOFENAudio-EN54-EVVOFENNet 0xffffffff 0xff -ets 
    /// NB the event source name is case sensitive and the numbers after the event source are hex.
    /// 
    /// Stop live capture with:
    ///   logman stop -n EvvofenNetMessages -ets
    /// 
    /// For diagnostics/debugging purposes only.
    /// </summary>
    [EventSource(Name = EvvofenNetEventSourceName)]
    public sealed class EvvofenNetEventSource : SingletonEventSource<EvvofenNetEventSource>
    {
        /// <summary>
        /// This name is the provider name that ETW sessions and the config file must match exactly,
        /// since matching is case sensitive; renaming it changes the provider identity and silently
        /// detaches existing captures.
        /// </summary>
        public const string EvvofenNetEventSourceName = "EVVOFENAudio-EN54-EVVOFENNet";

        /// <summary>
        /// Event IDs are part of the manifest contract; each must match the Event attribute on
        /// exactly one method, and changing one breaks consumers that filter by ID.
        /// </summary>
        public const int ReceivedMessageEventId = 1;
        public const int SentMessageEventId = 2;

        private class Keywords
        {
            /// <summary>
            /// EvvofenNet activity.
            /// </summary>
            public const EventKeywords EvvofenNet = (EventKeywords)0x0001;

            /// <summary>
            /// SNMP activity
            /// </summary>
            public const EventKeywords Snmp = (EventKeywords)0x0002;

            /// <summary>
            /// Dante activity
            /// </summary>
            public const EventKeywords Dante = (EventKeywords)0x0004;

            /// <summary>
            /// FTP activity
            /// </summary>
            public const EventKeywords Ftp = (EventKeywords)0x0008;
        }

        public EvvofenNetEventSource()
            : base(runAsStandalone: true)
        {
        }

        /// <summary>
        /// Converts the address and payload to strings only when a listener is enabled, so the hex
        /// formatting cost is not paid when tracing is off.
        /// </summary>
        [NonEvent]
        public void ReceivedMessage(IPAddress source, int objectId, int messageId, int messageNumber, byte[] data)
        {
            if (IsEnabled())
            {
                // A null address would throw here before anything is logged.
                ReceivedMessage(source.ToString(), objectId, messageId, messageNumber, Stringify(data));
            }
        }

        /// <summary>
        /// The parameter order and types of this event method must match the order in which
        /// WriteMessage fills its five descriptors, or the payload will be decoded under the wrong
        /// field names.
        /// </summary>
        [Event(ReceivedMessageEventId, Level = EventLevel.Verbose, Channel = EventChannel.Operational)]
        public void ReceivedMessage(string source, int objectId, int messageId, int messageNumber, string data)
        {
            if (IsEnabled())
            {
                WriteMessage(ReceivedMessageEventId, source, objectId, messageId, messageNumber, data);
            }
        }

        [NonEvent]
        public void SentMessage(IPAddress destination, int objectId, int messageId, int messageNumber, byte[] data)
        {
            if (IsEnabled())
            {
                SentMessage(destination.ToString(), objectId, messageId, messageNumber, Stringify(data));
            }
        }

        [Event(SentMessageEventId, Level = EventLevel.Verbose, Channel = EventChannel.Operational)]
        public void SentMessage(string source, int objectId, int messageId, int messageNumber, string data)
        {
            if (IsEnabled())
            {
                WriteMessage(SentMessageEventId, source, objectId, messageId, messageNumber, data);
            }
        }

        [NonEvent]
        private unsafe void WriteMessage(int eventId, string address, int objectId, int messageId, int messageNumber, string data)
        {
            // Five descriptors, one per event parameter, in declaration order: address, objectId,
            // messageId, messageNumber, data.
            var descrs = stackalloc EventData[5];
            // Pinning keeps the string buffers from moving while WriteEventCore reads them through
            // raw pointers.
            fixed (char* ptrAddr = address)
            fixed (char* ptrData = data)
            {
                descrs[0].DataPointer = (IntPtr)ptrAddr;
                descrs[0].Size = (address.Length + 1) * 2;

                // Taking the address of the parameters is valid because they are locals on the
                // stack for the duration of the call.
                descrs[1].DataPointer = (IntPtr)(&objectId);
                descrs[1].Size = 4;

                descrs[2].DataPointer = (IntPtr)(&messageId);
                descrs[2].Size = 4;

                descrs[3].DataPointer = (IntPtr)(&messageNumber);
                descrs[3].Size = 4;

                descrs[4].DataPointer = (IntPtr)ptrData;
                descrs[4].Size = (data.Length + 1) * 2;

                // The count passed here must equal the number of filled descriptors.
                WriteEventCore(eventId, 5, descrs);
            }
        }

        [NonEvent]
        private string Stringify(byte[] data)
        {
            // Convert the payload to hex
            if (data == null || data.Length == 0)
            {
                return string.Empty;
            }

            // Each byte becomes two hex digits plus a space, so the builder grows past this
            // initial capacity; it is a hint only.
            StringBuilder stringData = new StringBuilder(data.Length * 2);
            for (int i = 0; i < data.Length; ++i)
            {
                stringData.AppendFormat("{0:X2} ", data[i]);
            }

            // Drops the trailing space, so {0x0A, 0xFF} gives "0A FF"; the early return for empty
            // input keeps the length from going negative.
            return stringData.ToString(0, stringData.Length - 1);
        }
    }
}
