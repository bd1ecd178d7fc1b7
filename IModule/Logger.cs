/*
 * Writes entries to the Windows event log under the StaticStrings.belnoria log, creating the event
 * source and sizing the log on first use. Write filters through LogControl, encodes the level into
 * the event id, and lets a message resource DLL build the text from insertion strings. Write2
 * formats the text itself and skips the filter.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Net.NetworkInformation;
using System.Xml.Serialization;

namespace IModule
{
    public static class Logger
    {
        /*
         * EventId 0-31
         * Info	   1073741824-1073741855
         * Warning 2147483648-2147483679
         * Error   3221225472-3221225503
         */

        const int NoCategory = 0;
        static readonly object sourceLock = new object();   // ソースの確認と作成を同時に行わない

        public static void Write2(object source, EventLevel level, short category, string format, params object[] args) {

            string name;

            // A string is used as the source name as is, a Type gives its FullName, and any other
            // object gives its runtime type name.
            if (source.GetType() == typeof(string))
                name = source as string;
            else if (source.GetType() == typeof(Type))
                name = (source as Type).FullName;
            else
                name = source.GetType().ToString();

            lock (sourceLock) {
                if (!EventLog.SourceExists(name)) {
                    EventLog.CreateEventSource(name, StaticStrings.belnoria);

                    EventLog el = new EventLog(StaticStrings.belnoria);
                    try {
                        // Sets the log to 512000 KB and lets entries older than 14 days be
                        // overwritten. This runs only when this call created the source.
                        el.MaximumKilobytes = 512000;

                        el.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 14);
                    }
                    catch (NotSupportedException) { } // Monoのイベントログにはサイズの設定がない
                }
            }

            string msg = String.Format(format, args);
            // NoCategory goes into the event-id slot and category into the category slot, so every
            // Write2 entry has event id 0.
            EventLog.WriteEntry(name, msg, (EventLogEntryType)level, NoCategory, category);
        }

        /// <summary>
        /// Sets the top two bits of the id by level, matching the ranges above. For example,
        /// Warning with id 5 gives 0x80000005 = 2147483653. Other levels leave the id unchanged.
        /// </summary>
        static UInt32 EventId(EventLevel level, uint id) {
            uint mid = id;
            switch (level) {
                case EventLevel.Info:
                    mid += 0x40000000; break;

                case EventLevel.Warning:
                    mid += 0x80000000; break;

                case EventLevel.Error:
                    mid += 0xC0000000; break;
            }

            return mid;
        }

        public static void Write(object source, EventLevel level, uint eventId, params object[] args) {
            string name;

            if (source.GetType() == typeof(string))
                name = source as string;
            else if (source.GetType() == typeof(Type))
                name = (source as Type).FullName;
            else
                name = source.GetType().ToString();

            // Events rejected by Judge return before any event source is created.
            if (LogControl.Judge(name, eventId, level) == false) {
                return;
            }

            lock (sourceLock) {
                if (!EventLog.SourceExists(name)) {
                    EventSourceCreationData s = new EventSourceCreationData(name, StaticStrings.belnoria);
                    string dllfile = System.IO.Path.Combine(StaticStrings.ExecPath, "PBACKLogMessage.dll");
                    // The same DLL supplies both the message text and the two categories.
                    s.MessageResourceFile = dllfile;
                    s.CategoryResourceFile = dllfile;
                    s.CategoryCount = 2;
                    EventLog.CreateEventSource(s);


                    EventLog el = new EventLog(StaticStrings.belnoria);
                    try {
                        el.MaximumKilobytes = 512000;

                        el.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 14);
                    }
                    catch (NotSupportedException) { } // Monoのイベントログにはサイズの設定がない
                }
            }

            // The level is cast numerically to EventLogEntryType, so the entry type is whichever
            // member has the same integer value.
            EventInstance ev = new EventInstance((long)EventId(level, eventId), NoCategory, (EventLogEntryType)level);

            EventLog.WriteEvent(name, ev, args);
        }
    }
}
