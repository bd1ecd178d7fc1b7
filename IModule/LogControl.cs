/*
 * Decides whether an event may be logged, using rules read from LogSettings.xml for the level name
 * passed to Initialize. Each level holds allow or deny groups of class, id and level patterns,
 * kept in file order. Judge walks the groups in order and the first group with a matching pattern
 * decides. Logger.Write asks Judge before writing anything.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Xml.Serialization;

namespace IModule
{
    struct EventInfo {
        public string className;
        public uint EventID;
        public EventLevel level;

        public EventInfo(string _class, uint id, EventLevel _level) {
            className = _class;
            EventID = id;
            level = _level;
        }

        /// <summary>
        /// An empty class name, id 0 or level 0 each act as a wildcard, so a pattern with all three
        /// matches every event.
        /// </summary>
        public bool Match(EventInfo info) {
            if (!String.IsNullOrEmpty(className) && className != info.className) return false;
            if (EventID != 0 && EventID != info.EventID) return false;
            if ((int)level != 0 && level != info.level) return false;
            return true;
        }
    }
    class EventLogSetting {
        public bool allow;
        public List<EventInfo> list = new List<EventInfo>();
    }
    public static class LogControl
    {
        static string Level;

        static Dictionary<string, Dictionary<string, HashSet<EventInfo>>> allowlist;
        static Dictionary<string, Dictionary<string, HashSet<EventInfo>>> denylist;
        /// <summary>
        /// Maps each level name from the settings file to its groups, in file order.
        /// </summary>
        static Dictionary<string, List<EventLogSetting>> eventlist;

        static bool Initialized;
        /// <summary>
        /// If the file is missing or unreadable, Initialized stays false and Judge allows every
        /// event.
        /// </summary>
        public static bool Initialize(string level) {
            allowlist = new Dictionary<string, Dictionary<string, HashSet<EventInfo>>>();
            denylist = new Dictionary<string, Dictionary<string, HashSet<EventInfo>>>();
            Level = level;

            LOGSETTINGS settings;
            if (Serializer<LOGSETTINGS>.TryDeserialize(System.IO.Path.Combine(StaticStrings.ExecPath, "LogSettings.xml"), out settings) == false) {
                Initialized = false;
                return false;
            }
            
            Initialized = true;

            eventlist = new Dictionary<string, List<EventLogSetting>>();

            foreach (LOGSETTINGSLOGLEVEL leveltemp in settings.Items) {

                List<EventLogSetting> evlist = new List<EventLogSetting>();

                foreach (LOGSETTINGSLOGLEVELOUTPUT outputtemp in leveltemp.OUTPUT) {

                    EventLogSetting el = new EventLogSetting();

                    el.allow = (outputtemp.type.ToLower() == "allow" ? true : false);

                    foreach (LOGSETTINGSLOGLEVELOUTPUTCLASS classtemp in outputtemp.CLASS) {
                        foreach (LOGSETTINGSLOGLEVELOUTPUTCLASSEVENT eventtemp in classtemp.EVENT) {

                            uint id;
                            // A blank or non-numeric id becomes 0, the wildcard.
                            if (string.IsNullOrEmpty(eventtemp.id) || !UInt32.TryParse(eventtemp.id, out id))
                                id = 0;

                            // The level text must name an EventLevel member, or Enum.Parse throws
                            // out of Initialize.
                            EventLevel lev = (EventLevel)System.Enum.Parse(typeof(EventLevel), eventtemp.level);

                            EventInfo ei = new EventInfo(classtemp.name, id, lev);
                            el.list.Add(ei);
                        }
                    }
                    evlist.Add(el);
                }
                // A repeated level name makes Add throw.
                eventlist.Add(leveltemp.level, evlist);
            }

            return true;
        }

        public static bool Judge(string sourceName,uint eventId,EventLevel level) {
            if (Initialized == false)
                return true;

            EventInfo key = new EventInfo(sourceName, eventId, level);
            bool result = true;

            // Level must be a key in eventlist, or the indexer throws KeyNotFoundException.
            foreach (EventLogSetting item in eventlist[Level]) {
                foreach (EventInfo ei in item.list) {
                    if (ei.Match(key)) {
                        if (item.allow) return true;
                        else return false;
                    }
                }
                // When no pattern matches, the last group decides. After an allow group the event
                // is denied, after a deny group it is allowed. For example, groups [deny A, allow
                // B] and an event matching neither gives false. An empty group list gives true.
                if (item.allow) result = false;
                else result = true;
            }
            return result;
        }
    }
}
