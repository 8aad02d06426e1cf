/*
 * Gives each derived event source one lazily created shared instance, reached through the static
 * Write property, and supplies WriteEvent overloads for three or four mixed Int32 and String
 * payloads. Each overload pins its strings, fills a stack-allocated EventData array with one
 * descriptor per argument in argument order, and passes that array to WriteEventCore.
 */
using Microsoft.Diagnostics.Tracing;
using System;

namespace Evvofen.Logging.Etw
{
    /// <summary>
    /// A singleton ETW event source.
    /// </summary>
    public abstract class SingletonEventSource<T> : EventSource where T : EventSource, new()
    {
        /// <summary>
        /// Being static in a generic class, this field exists once per T, so each derived source
        /// type gets its own instance.
        /// </summary>
        private static T _Write;
        private static readonly object _WriteLock = new object();
        public static T Write
        {
            get
            {
                // Created lazily on first read under a lock, so two threads reading at once get
                // the same instance.
                lock (_WriteLock) if (_Write == null) _Write = new T();
                return _Write;
            }
        }

        /// <summary>
        /// Hands the flag unchanged to the base EventSource constructor; nothing else is set up
        /// here.
        /// </summary>
        public SingletonEventSource(bool runAsStandalone)
            : base(runAsStandalone)
        {

        }

        #region Write Event Overloads
        /// <summary>
        /// NonEvent keeps this helper out of the events EventSource discovers by reflection, so it
        /// gets no event id of its own; derived event methods call it with their own id.
        /// </summary>
        [NonEvent]
        protected unsafe void WriteEvent(Int32 eventId, Int32 arg1, Int32 arg2, String arg3)
        {
            // Pinning keeps the string from moving during garbage collection while WriteEventCore
            // reads through its pointer; Int32 arguments are parameters on the stack and need no
            // pinning.
            fixed (Char* pArg3 = arg3)
            {
                // Stack memory lives until the method returns, which covers the WriteEventCore
                // call; the count passed there must match the descriptors filled.
                EventData* data = stackalloc EventData[3];
                data[0].DataPointer = (IntPtr)(&arg1); data[0].Size = sizeof(Int32);
                data[1].DataPointer = (IntPtr)(&arg2); data[1].Size = sizeof(Int32);
                // String size is UTF-16 bytes plus a two-byte null terminator: for "abc" that is 2
                // * 3 + 2 = 8 bytes. Strings must be non-null, as Length is read.
                data[2].DataPointer = (IntPtr)pArg3; data[2].Size = 2 * arg3.Length + 2;
                WriteEventCore(eventId, 3, data);
            }
        }

        [NonEvent]
        protected unsafe void WriteEvent(Int32 eventId, Int32 arg1, String arg2, String arg3)
        {
            fixed (Char* pArg2 = arg2)
            fixed (Char* pArg3 = arg3)
            {
                EventData* data = stackalloc EventData[3];
                data[0].DataPointer = (IntPtr)(&arg1); data[0].Size = sizeof(Int32);
                data[1].DataPointer = (IntPtr)pArg2; data[1].Size = 2 * arg2.Length + 2;
                data[2].DataPointer = (IntPtr)pArg3; data[2].Size = 2 * arg3.Length + 2;
                WriteEventCore(eventId, 3, data);
            }
        }

        [NonEvent]
        protected unsafe void WriteEvent(Int32 eventId, String arg1, Int32 arg2, String arg3)
        {
            fixed (Char* pArg1 = arg1)
            fixed (Char* pArg3 = arg3)
            {
                EventData* data = stackalloc EventData[3];
                data[0].DataPointer = (IntPtr)pArg1; data[0].Size = 2 * arg1.Length + 2;
                data[1].DataPointer = (IntPtr)(&arg2); data[1].Size = sizeof(Int32);
                data[2].DataPointer = (IntPtr)pArg3; data[2].Size = 2 * arg3.Length + 2;
                WriteEventCore(eventId, 3, data);
            }
        }

        /// <summary>
        /// Descriptor order follows argument order, which must match the parameter order of the
        /// event method that calls this, or consumers decode the payload fields wrongly.
        /// </summary>
        [NonEvent]
        protected unsafe void WriteEvent(Int32 eventId, Int32 arg1, String arg2, Int32 arg3, String arg4)
        {
            fixed (Char* pArg2 = arg2)
            fixed (Char* pArg4 = arg4)
            {
                EventData* data = stackalloc EventData[4];
                data[0].DataPointer = (IntPtr)(&arg1); data[0].Size = sizeof(Int32);
                data[1].DataPointer = (IntPtr)pArg2; data[1].Size = 2 * arg2.Length + 2;
                data[2].DataPointer = (IntPtr)(&arg3); data[2].Size = sizeof(Int32);
                data[3].DataPointer = (IntPtr)pArg4; data[3].Size = 2 * arg4.Length + 2;
                WriteEventCore(eventId, 4, data);
            }
        }

        /// <summary>
        /// Same layout as the other four-argument overloads, only the Int32 and String slots
        /// differ; for example ("src", 5, 7, "x") gives sizes 8, 4, 4 and 4.
        /// </summary>
        [NonEvent]
        protected unsafe void WriteEvent(Int32 eventId, String arg1, Int32 arg2, Int32 arg3, String arg4)
        {
            fixed (Char* pArg1 = arg1)
            fixed (Char* pArg4 = arg4)
            {
                EventData* data = stackalloc EventData[4];
                data[0].DataPointer = (IntPtr)pArg1; data[0].Size = 2 * arg1.Length + 2;
                data[1].DataPointer = (IntPtr)(&arg2); data[1].Size = sizeof(Int32);
                data[2].DataPointer = (IntPtr)(&arg3); data[2].Size = sizeof(Int32);
                data[3].DataPointer = (IntPtr)pArg4; data[3].Size = 2 * arg4.Length + 2;
                WriteEventCore(eventId, 4, data);
            }
        }

        [NonEvent]
        protected unsafe void WriteEvent(int eventId, String arg1, String arg2, Int32 arg3, String arg4)
        {
            fixed (Char* pArg1 = arg1)
            fixed (Char* pArg2 = arg2)
            fixed (Char* pArg4 = arg4)
            {
                EventData* data = stackalloc EventData[4];
                data[0].DataPointer = (IntPtr)pArg1; data[0].Size = 2 * arg1.Length + 2;
                data[1].DataPointer = (IntPtr)pArg2; data[1].Size = 2 * arg2.Length + 2;
                data[2].DataPointer = (IntPtr)(&arg3); data[2].Size = sizeof(Int32);
                data[3].DataPointer = (IntPtr)pArg4; data[3].Size = 2 * arg4.Length + 2;
                WriteEventCore(eventId, 4, data);
            }
        }

        [NonEvent]
        protected unsafe void WriteEvent(int eventId, String arg1, Int32 arg2, String arg3, String arg4)
        {
            fixed (Char* pArg1 = arg1)
            fixed (Char* pArg3 = arg3)
            fixed (Char* pArg4 = arg4)
            {
                EventData* data = stackalloc EventData[4];
                data[0].DataPointer = (IntPtr)pArg1; data[0].Size = 2 * arg1.Length + 2;
                data[1].DataPointer = (IntPtr)(&arg2); data[1].Size = sizeof(Int32);
                data[2].DataPointer = (IntPtr)pArg3; data[2].Size = 2 * arg3.Length + 2;
                data[3].DataPointer = (IntPtr)pArg4; data[3].Size = 2 * arg4.Length + 2;
                WriteEventCore(eventId, 4, data);
            }
        }

        /// <summary>
        /// All four slots are strings, so every size is computed from a length and all four
        /// pointers are pinned together for the single WriteEventCore call.
        /// </summary>
        [NonEvent]
        protected unsafe void WriteEvent(int eventId, String arg1, String arg2, String arg3, String arg4)
        {
            fixed (Char* pArg1 = arg1)
            fixed (Char* pArg2 = arg2)
            fixed (Char* pArg3 = arg3)
            fixed (Char* pArg4 = arg4)
            {
                EventData* data = stackalloc EventData[4];
                data[0].DataPointer = (IntPtr)pArg1; data[0].Size = 2 * arg1.Length + 2;
                data[1].DataPointer = (IntPtr)pArg2; data[1].Size = 2 * arg2.Length + 2;
                data[2].DataPointer = (IntPtr)pArg3; data[2].Size = 2 * arg3.Length + 2;
                data[3].DataPointer = (IntPtr)pArg4; data[3].Size = 2 * arg4.Length + 2;
                WriteEventCore(eventId, 4, data);
            }
        }
        #endregion
    }
}
