/*
 * EventMessage loads message.xml once into a table keyed by class name and event id, and turns an
 * event id into formatted text. It fills the {n} placeholders with values read from members of a
 * given object. FileCounter holds the tallies of one backup run and renders them as reports.
 * FileMediator keeps a process-wide table of FileCounter objects keyed by an int id and writes it
 * to FileCount.xml after each change. Every FileMediator update holds the write lock across both
 * the change and the save.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using System.Threading;

namespace IModule {
    public class EventMessage {
        /// <summary>
        /// Resolved against StaticStrings.ExecPath in the constructor.
        /// </summary>
        private string messagefile = "message.xml";
        /// <summary>
        /// The outer key is the class name from message.xml and the inner key is the numeric event
        /// id.
        /// </summary>
        private Dictionary<string, Dictionary<uint, MESSAGESCLASSEVENT>> messages = null;

        private EventMessage() {
            this.messages = new Dictionary<string, Dictionary<uint, MESSAGESCLASSEVENT>>();

            // This local shadows the field. Only the tables converted from it below are kept.
            MESSAGES messages = Serializer<MESSAGES>.Deserialize(System.IO.Path.Combine(StaticStrings.ExecPath, messagefile));

            foreach (MESSAGESCLASS item in messages.Items) {
                Dictionary<uint, MESSAGESCLASSEVENT> d = new Dictionary<uint, MESSAGESCLASSEVENT>();
                if (item.EVENT != null) {
                    foreach (MESSAGESCLASSEVENT eventitem in item.EVENT) {
                        uint id;
                        // Events whose id is not a valid uint are skipped. A repeated id within
                        // one class makes Add throw, and a repeated class name throws at the outer
                        // Add.
                        if (UInt32.TryParse(eventitem.id, out id))
                            d.Add(id, eventitem);
                    }
                }
                this.messages.Add(item.name, d);

            }
        }

        /// <summary>
        /// Double-checked lazy singleton. The file is read on the first use of Instance and never
        /// reloaded, so later edits to message.xml are not seen.
        /// </summary>
        private static EventMessage instance = null;
        private static object syncRoot = new object();

        public static EventMessage Instance {
            get {
                if (instance == null) {
                    lock (syncRoot) {
                        if (instance == null) {
                            instance = new EventMessage();
                        }
                    }
                }
                return instance;
            }
        }

        public static string GetMessage(uint eventId, object obj) {
            // Id 0 means no message and returns an empty string without touching the table.
            if (eventId == 0)
                return "";

            List<string> para = new List<string>();
            string ret = null;
            MESSAGESCLASSEVENT message;

            // The lookup key is the runtime type name of obj, such as "IModule.FileCounter", so it
            // must match the class name in message.xml exactly.
            string classname = obj.GetType().ToString();

            if (Instance.messages.ContainsKey(classname)) {
                Dictionary<uint, MESSAGESCLASSEVENT> d = Instance.messages[classname];

                if (d.TryGetValue(eventId, out message)) {
                    StringBuilder o = new StringBuilder();
                    o.Append("");
                    if (message.MESSAGE != null) {
                        foreach (string item in message.MESSAGE) {
                            // Every template line ends with a newline, so the lines "A {0}" and
                            // "B" become "A {0}" + newline + "B" + newline before formatting.
                            o.AppendLine(item);
                        }
                    }
                    ret = o.ToString();

                    if (message.MEMBER != null) {
                        // Each MEMBER entry supplies one placeholder argument, in order: the first
                        // fills {0}, the next {1}, and so on. A null value is rendered as
                        // "_null_".
                        foreach (MEMBER member in message.MEMBER) {
                            MessageParam[] mp = CreateMessageParam(member);

                            // Dynamic.Get receives obj and the parsed member chain. The ToString
                            // of its result becomes the argument.
                            object v = Dynamic.Get(obj, mp);
                            if (v != null) para.Add(v.ToString());
                            else para.Add("_null_");
                        }
                    }

                }
            }
            // An unknown class or id returns a fixed "not defined" text containing the id instead
            // of throwing.
            if (ret == null)
                return String.Format("ID:{0}のメッセージは定義されていません", eventId);
            else
                return String.Format(ret, para.ToArray());
        }

        /// <summary>
        /// Looks up by an explicit class name instead of an object, the way ActiveDirectoryHelper
        /// passes its type's FullName.
        /// </summary>
        public static string GetMessage(string classname,uint eventId) {
            // para is never filled in this overload. Templates used here must contain no {n}
            // placeholders and must double any literal braces, or String.Format throws
            // FormatException.
            List<string> para = new List<string>();
            string ret = null;
            MESSAGESCLASSEVENT message;

            if (Instance.messages.ContainsKey(classname)) {
                Dictionary<uint, MESSAGESCLASSEVENT> d = Instance.messages[classname];

                if (d.TryGetValue(eventId, out message)) {
                    StringBuilder o = new StringBuilder();
                    if (message.MESSAGE != null) {
                        foreach (string item in message.MESSAGE) {
                            o.AppendLine(item);
                        }
                    }
                    ret = o.ToString();

                }
            }
            if (ret == null)
                return String.Format("ID:{0}のメッセージは定義されていません", eventId);
            else
                return String.Format(ret, para.ToArray());
        }

        /// <summary>
        /// Flattens a nested MEMBER element into an ordered path, one MessageParam per level.
        /// Descent follows only the first MEMBER1 child, so any siblings after index 0 are ignored.
        /// </summary>
        private static MessageParam[] CreateMessageParam(MEMBER param) {
            MEMBER p = param;
            List<MessageParam> m_param = new List<MessageParam>();

            while (p != null) {
                MessageParam ret = new MessageParam();
                ret.name = p.name;

                // The type text must name a ParamType member exactly. Otherwise Enum.Parse throws,
                // and the exception propagates out of GetMessage.
                ret.type = (ParamType)Enum.Parse(typeof(ParamType), p.type);
                if (ret.type == ParamType.Method)
                    ret.param = GetMethodParam(p.METHODPARAM);

                if (p.MEMBER1 != null) {
                    p = p.MEMBER1[0];
                }
                else {
                    p = null;
                }
                m_param.Add(ret);
            }

            return m_param.ToArray();
        }

        /// <summary>
        /// Converts METHODPARAM entries into call arguments. Null or empty input gives null, not an
        /// empty array.
        /// </summary>
        private static object[] GetMethodParam(MEMBERMETHODPARAM[] methodParams) {
            if (methodParams == null)
                return null;
            if (methodParams.Length == 0)
                return null;

            List<object> ret = new List<object>();
            foreach (MEMBERMETHODPARAM item in methodParams) {
                if (item.type == "int") {
                    int value;
                    // A value that fails to parse is passed as 0, so "abc" becomes 0.
                    Int32.TryParse(item.Value, out value);
                    ret.Add(value);
                }
                else {
                    // Any type other than "int" is passed as the raw string.
                    ret.Add(item.Value);
                }
            }
            return ret.ToArray();
        }
    }


    /// <summary>
    /// Tallies one backup run. listfile is the number of targets, hardlink, backup and exist
    /// classify how the targets ended, and the eight exception fields break down the failures.
    /// </summary>
    public class FileCounter {
        public ulong listfile;
        public ulong hardlink;
        public ulong backup;
        public ulong exist;
        public ulong prehardlink;

        public ulong Unknown;
        public ulong FileLock;
        public ulong UnauthorizedAccess;
        public ulong Argument;
        public ulong FileNotFound;
        public ulong DirectoryNotFound;
        public ulong DriveNotFound;
        public ulong PathTooLong;

        /// <summary>
        /// Computed from the eight failure fields and left out of the XML, so only its parts are
        /// saved.
        /// </summary>
        [XmlIgnore]
        public ulong Unable { get { return Unknown + FileLock + UnauthorizedAccess + Argument + FileNotFound + DirectoryNotFound + DriveNotFound + PathTooLong; } }

        public bool connected;

        public FileCounter() {
            listfile = 0;
            hardlink = 0;
            backup = 0;
            exist = 0;
            prehardlink = 0;
            Unknown = 0;
            FileLock = 0;
            UnauthorizedAccess = 0;
            Argument = 0;
            FileNotFound = 0;
            DirectoryNotFound = 0;
            DriveNotFound = 0;
            PathTooLong = 0;
            connected = false;
        }

        /// <summary>
        /// The run balances when every listed file is accounted for. For example, listfile 10,
        /// backup 6, hardlink 2, exist 1 and FileLock 1 give 6+2+1+1 = 10, so the result is true.
        /// prehardlink is not part of the sum.
        /// </summary>
        public bool IsOK() {
            if (listfile == backup + hardlink + exist + Unable)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Uses the same balance as IsOK. Balanced with no failures gives Info, balanced with
        /// failures (as in the IsOK example) gives Warning, and unbalanced gives Error.
        /// </summary>
        public EventLevel GetEventLevel() {
            if (listfile == backup + hardlink + exist + Unable) {
                if (Unable > 0) return EventLevel.Warning;
                else return EventLevel.Info;
            }
            else
                return EventLevel.Error;
        }

        public bool IsExceptionsZero() {
            if (Unknown == 0
            && FileLock == 0
            && UnauthorizedAccess == 0
            && Argument == 0
            && FileNotFound == 0
            && DirectoryNotFound == 0
            && DriveNotFound == 0
            && PathTooLong == 0) return true;

            return false;
        }

        public string FileCount() {
            StringBuilder s = new StringBuilder();

            s.AppendLine("<バックアップファイル数の明細>");
            s.AppendFormat("・バックアップ対象数:{0}\r\n", listfile);
            s.AppendFormat("・ハードリンク数:{0}\r\n", hardlink);
            // The new/updated line counts attempted copies, that is, successes plus failures. The
            // breakdown follows.
            s.AppendFormat("・新規、更新数:{0}\r\n", backup + Unable);

            s.AppendLine("(内訳)");
            s.AppendFormat("・バックアップ成功:{0}\r\n", backup);
            s.AppendFormat("・バックアップ失敗:{0}\r\n", Unable);

            return s.ToString();
        }

        public string UnableCount() {
            StringBuilder s = new StringBuilder();

            s.AppendLine("<バックアップ失敗の内訳>");

            // Only nonzero causes are listed. Unknown comes last and ends with a space instead of
            // a line break.
            if (FileLock != 0) s.AppendFormat("・ロック:{0}\r\n", FileLock);

            if (UnauthorizedAccess != 0) s.AppendFormat("・アクセス権が無い:{0}\r\n", UnauthorizedAccess);

            if (Argument != 0) s.AppendFormat("・不正なファイル名:{0}\r\n", Argument);

            if (FileNotFound != 0) s.AppendFormat("・存在しないファイル:{0}\r\n", FileNotFound);

            if (DirectoryNotFound != 0) s.AppendFormat("・存在しないフォルダ:{0}\r\n", DirectoryNotFound);

            if (DriveNotFound != 0) s.AppendFormat("・存在しないドライブ:{0}\r\n", DriveNotFound);

            if (PathTooLong != 0) s.AppendFormat("・パスが260文字を超過:{0}\r\n", PathTooLong);

            if (Unknown != 0) s.AppendFormat("・その他:{0} ", Unknown);

            return s.ToString();
        }
    }
    /// <summary>
    /// Process-wide store of FileCounter entries keyed by an int id, shared between threads through
    /// Instance.
    /// </summary>
    public class FileMediator {
        /// <summary>
        /// volatile so that the double-checked creation in Instance publishes a fully built object.
        /// </summary>
        private static volatile FileMediator instance;
        /// <summary>
        /// Guards Counter. Each method takes the lock once and calls no other locking method while
        /// holding it, because ReaderWriterLockSlim rejects recursion by default.
        /// </summary>
        private static ReaderWriterLockSlim rwlock = new ReaderWriterLockSlim();
        private static object syncObj = new object();

        private static string XmlFile = "FileCount.xml";

        private volatile SerializableCollections.XmlDictionary<int, FileCounter> Counter;

        public static FileMediator Instance {
            get {
                if (instance == null) {
                    lock (syncObj) {
                        if (instance == null) {
                            instance = new FileMediator();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Starts from FileCount.xml when the file exists, so counts survive a restart. Otherwise
        /// the table starts empty.
        /// </summary>
        private FileMediator() {
            if (System.IO.File.Exists(System.IO.Path.Combine(StaticStrings.ExecPath,XmlFile))) 
                Load();
            else
                Counter = new SerializableCollections.XmlDictionary<int, FileCounter>();
        }

        /// <summary>
        /// Takes no lock. It replaces Counter wholesale and falls back to an empty table when
        /// Resume returns null.
        /// </summary>
        public void Load() {
            string file = System.IO.Path.Combine(StaticStrings.ExecPath, XmlFile); 

            Counter = Serializer<SerializableCollections.XmlDictionary<int, FileCounter>>.Resume(file);

            if (Counter == null)
                Counter = new SerializableCollections.XmlDictionary<int, FileCounter>();
        }

        /// <summary>
        /// Takes no lock itself. Each mutator calls it while holding the write lock, so the file
        /// matches the table it just changed.
        /// </summary>
        public void Save() {
            string file = System.IO.Path.Combine(StaticStrings.ExecPath, XmlFile);
            Serializer<SerializableCollections.XmlDictionary<int, FileCounter>>.Suspend(Counter, file);
        }

        public void Remove(int host) {
            rwlock.EnterWriteLock();
            try {
                Counter.Remove(host);
                Save();
            }
            finally {
                rwlock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Copies the stored counts into the caller's object, which must not be null. On a miss,
        /// only listfile, backup, hardlink, exist and connected are reset and false is returned.
        /// prehardlink and the failure fields keep whatever the caller put there.
        /// </summary>
        public bool GetFileCount(int familyId, ref FileCounter counter) {
            rwlock.EnterReadLock();
            try {
                if (Counter.ContainsKey(familyId)) {
                    counter.listfile = Counter[familyId].listfile;
                    counter.backup = Counter[familyId].backup;
                    counter.hardlink = Counter[familyId].hardlink;
                    counter.exist = Counter[familyId].exist;
                    counter.prehardlink = Counter[familyId].prehardlink;

                    counter.FileLock = Counter[familyId].FileLock;
                    counter.UnauthorizedAccess = Counter[familyId].UnauthorizedAccess;
                    counter.Argument = Counter[familyId].Argument;
                    counter.FileNotFound = Counter[familyId].FileNotFound;
                    counter.DirectoryNotFound = Counter[familyId].DirectoryNotFound;
                    counter.DriveNotFound = Counter[familyId].DriveNotFound;
                    counter.PathTooLong = Counter[familyId].PathTooLong;
                    counter.Unknown = Counter[familyId].Unknown;

                    counter.connected = Counter[familyId].connected;
                    return true;
                }
                else {
                    counter.listfile = 0;
                    counter.backup = 0;
                    counter.hardlink = 0;
                    counter.exist = 0;
                    counter.connected = false;
                    return false;
                }
            }
            finally {
                rwlock.ExitReadLock();
            }
        }

        /// <summary>
        /// Adds a zeroed entry only when the id is new. An existing entry keeps its counts, and the
        /// file is written only when something was added.
        /// </summary>
        public void NewCounter(int familyId) {
            rwlock.EnterWriteLock();
            try {
                if (!Counter.ContainsKey(familyId)) {
                    FileCounter c = new FileCounter();

                    Counter.Add(familyId, c);

                    Save();
                }
            }
            finally {
                rwlock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Replaces listfile instead of adding to it, unlike the other counters, and marks the
        /// entry connected.
        /// </summary>
        public void list(int familyId, ulong count) {
            rwlock.EnterWriteLock();
            try {
                if (Counter.ContainsKey(familyId)) {
                    Counter[familyId].listfile = count;
                    Counter[familyId].connected = true;
                }
                else {
                    FileCounter c = new FileCounter();
                    c.listfile = count;
                    c.connected = true;
                    Counter.Add(familyId, c);
                }

                Save();
            }
            finally {
                rwlock.ExitWriteLock();
            }
        }

        public void prehardlink(int familyId, ulong count) {
            rwlock.EnterWriteLock();
            try {
                if (Counter.ContainsKey(familyId)) {
                    // Adds to the total, but unlike hardlink, backup and exist it does not set
                    // connected.
                    Counter[familyId].prehardlink += count;
                }
                else {
                    FileCounter c = new FileCounter();
                    c.prehardlink = count;
                    Counter.Add(familyId, c);
                }

                Save();
            }
            finally {
                rwlock.ExitWriteLock();
            }
        }

        public void hardlink(int familyId, ulong count) {
            rwlock.EnterWriteLock();
            try {
                if (Counter.ContainsKey(familyId)) {
                    Counter[familyId].hardlink += count;
                    Counter[familyId].connected = true;
                }
                else {
                    FileCounter c = new FileCounter();
                    c.hardlink = count;
                    c.connected = true;
                    Counter.Add(familyId, c);
                }

                Save();
            }
            finally {
                rwlock.ExitWriteLock();
            }
        }

        public void backup(int familyId, ulong count) {
            rwlock.EnterWriteLock();
            try {
                if (Counter.ContainsKey(familyId)) {
                    Counter[familyId].backup += count;
                    Counter[familyId].connected = true;
                }
                else {
                    FileCounter c = new FileCounter();
                    c.backup = count;
                    c.connected = true;
                    Counter.Add(familyId, c);
                }

                Save();
            }
            finally {
                rwlock.ExitWriteLock();
            }
        }

        public void exist(int familyId, ulong count) {
            rwlock.EnterWriteLock();
            try {
                if (Counter.ContainsKey(familyId)) {
                    Counter[familyId].exist += count;
                    Counter[familyId].connected = true;
                }
                else {
                    FileCounter c = new FileCounter();
                    c.exist = count;
                    c.connected = true;
                    Counter.Add(familyId, c);
                }

                Save();
            }
            finally {
                rwlock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Adds only the eight failure fields of counter and ignores its success counts. A missing
        /// id gets a new entry seeded with those values.
        /// </summary>
        public void ExceptionsAdd(int familyId, FileCounter counter) {
            rwlock.EnterWriteLock();
            try {
                if (Counter.ContainsKey(familyId)) {
                    Counter[familyId].Unknown += counter.Unknown;
                    Counter[familyId].FileLock += counter.FileLock;
                    Counter[familyId].UnauthorizedAccess += counter.UnauthorizedAccess;
                    Counter[familyId].Argument += counter.Argument;
                    Counter[familyId].FileNotFound += counter.FileNotFound;
                    Counter[familyId].DirectoryNotFound += counter.DirectoryNotFound;
                    Counter[familyId].DriveNotFound += counter.DriveNotFound;
                    Counter[familyId].PathTooLong += counter.PathTooLong;

                    Counter[familyId].connected = true;
                }
                else {
                    FileCounter c = new FileCounter();
                    c.Unknown = counter.Unknown;
                    c.FileLock = counter.FileLock;
                    c.UnauthorizedAccess = counter.UnauthorizedAccess;
                    c.Argument = counter.Argument;
                    c.FileNotFound = counter.FileNotFound;
                    c.DirectoryNotFound = counter.DirectoryNotFound;
                    c.DriveNotFound = counter.DriveNotFound;
                    c.PathTooLong = counter.PathTooLong;

                    c.connected = true;
                    Counter.Add(familyId, c);
                }

                Save();
            }
            finally {
                rwlock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Subtracts the failure fields of an existing entry. A missing id changes nothing, but the
        /// file is still saved.
        /// </summary>
        public void ExceptionsSub(int familyId, FileCounter counter) {
            rwlock.EnterWriteLock();
            try {
                if (Counter.ContainsKey(familyId)) {
                    Counter[familyId].Unknown -= counter.Unknown;
                    Counter[familyId].FileLock -= counter.FileLock;
                    Counter[familyId].UnauthorizedAccess -= counter.UnauthorizedAccess;
                    Counter[familyId].Argument -= counter.Argument;
                    Counter[familyId].FileNotFound -= counter.FileNotFound;
                    Counter[familyId].DirectoryNotFound -= counter.DirectoryNotFound;
                    Counter[familyId].DriveNotFound -= counter.DriveNotFound;
                    Counter[familyId].PathTooLong -= counter.PathTooLong;

                    Counter[familyId].connected = true;
                }

                Save();
            }
            finally {
                rwlock.ExitWriteLock();
            }
        }

    }
}
