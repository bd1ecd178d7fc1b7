// Stand-in for System.Management (WMI), serving this machine as the target PC: Mono's System.Management
// is not implemented and the managed PCs are not here. This is the target PC: CIM_DataFile and Win32_Directory
// are answered from the local file system (a Windows path <drive>:\a\b\ is the local /a/b/, whatever the drive),
// StdRegProv finds an empty registry, Win32_Share and Win32_Process are kept in memory (no process is run).
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    /// <summary>
    /// Query parses the WQL with Wql.Parse, rejects classes and properties it does not model,
    /// builds candidates from an equality on Name or on Path, keeps those meeting every condition
    /// and copies out only the selected properties. Get and Invoke dispatch on class and method
    /// name, and the shares, the processes and the process counter are shared under one lock.
    /// </summary>
    internal static class TargetPc
    {
        private const uint Success = 0;
        private const uint RegistryNotFound = 2;        // ERROR_FILE_NOT_FOUND, StdRegProv's "no such key or value"
        private const uint ShareInvalidParameter = 21;
        private const uint ShareDuplicate = 22;
        private const uint ShareUnknownDirectory = 24;

        private static readonly string[] LogicalFileProperties = { "Name", "Drive", "Path", "CreationDate", "LastAccessed", "LastModified" };
        private static readonly string[] DateProperties = { "CreationDate", "LastAccessed", "LastModified" };
        private static readonly string[] RegistryMethods = { "EnumKey", "EnumValues", "GetStringValue", "GetExpandedStringValue" };

        private static readonly object sync = new object();
        private static readonly Dictionary<string, ManagementObject> shares = new Dictionary<string, ManagementObject>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<uint, string> processes = new Dictionary<uint, string>();
        private static uint lastProcessId = 1000;

        #region queries
        public static List<ManagementObject> Query(string wql)
        {
            WqlQuery query = Wql.Parse(wql);
            bool files = Is(query.ClassName, "CIM_DataFile");
            // Only these two classes can be queried here; a query on any other class, Win32_Share
            // included, throws InvalidClass, where real WMI would answer it.
            if (!files && !Is(query.ClassName, "Win32_Directory"))
                throw new ManagementException(ManagementStatus.InvalidClass, "Invalid class: " + query.ClassName);
            foreach (string property in query.Properties)
                Known(property, files, wql);
            foreach (WqlCondition condition in query.Conditions)
                Known(condition.Property, files, wql);

            List<ManagementObject> result = new List<ManagementObject>();
            foreach (ManagementObject candidate in Candidates(query, files))
            {
                if (query.Conditions.TrueForAll(condition => Matches(candidate, condition, wql)))
                    result.Add(Select(candidate, query.Properties));
            }
            return result;
        }

        // The entries the query can name: the one of "Name = ..." or those of the folder of "Path = ...".
        private static List<ManagementObject> Candidates(WqlQuery query, bool files)
        {
            List<ManagementObject> candidates = new List<ManagementObject>();
            string drive;
            List<string> parts;
            string name = Equality(query, "Name");
            if (name != null)
            {
                if (ToLocal(name, out drive, out parts) && parts.Count > 0)
                {
                    string entry = parts[parts.Count - 1];
                    parts.RemoveAt(parts.Count - 1);
                    string local = Path.Combine(LocalDirectory(parts), entry);
                    FileSystemInfo info = files ? (FileSystemInfo)new FileInfo(local) : new DirectoryInfo(local);
                    if (info.Exists)
                        candidates.Add(Describe(info, drive, parts, files));
                }
                return candidates;
            }
            string path = Equality(query, "Path");
            if (path == null)
                throw new ManagementException(ManagementStatus.NotSupported,
                    "The stand-in answers " + query.ClassName + " by Name or by Drive and Path only");
            // Without a Drive condition the drive is taken as c:, whereas WMI would search every
            // drive.
            drive = (Equality(query, "Drive") ?? "c:").ToLowerInvariant();
            parts = Split(path);
            DirectoryInfo directory = new DirectoryInfo(LocalDirectory(parts));
            FileSystemInfo[] entries;
            try
            {
                entries = files ? (FileSystemInfo[])directory.GetFiles() : directory.GetDirectories();
            }
            catch (IOException)
            {
                return candidates;              // no such folder: nothing, as WMI answers
            }
            catch (UnauthorizedAccessException)
            {
                return candidates;
            }
            foreach (FileSystemInfo info in entries)
            {
                if (!files && (info.Attributes & FileAttributes.ReparsePoint) != 0)
                    continue;                   // symbolic links to folders are left out, lest a walk loop
                try
                {
                    candidates.Add(Describe(info, drive, parts, files));
                }
                catch (IOException)
                {
                    // gone meanwhile
                }
            }
            return candidates;
        }

        // A CIM_DataFile or Win32_Directory of a local entry, spelt as WMI does: Name c:\a\b\file, Path \a\b\.
        private static ManagementObject Describe(FileSystemInfo info, string drive, List<string> folders, bool files)
        {
            ManagementObject obj = new ManagementObject(files ? "CIM_DataFile" : "Win32_Directory");
            string path = folders.Count == 0 ? "\\" : "\\" + string.Join("\\", folders) + "\\";
            obj["Name"] = drive + path + info.Name;
            obj["Drive"] = drive;
            obj["Path"] = path;
            obj["CreationDate"] = ManagementDateTimeConverter.ToDmtfDateTime(info.CreationTime);
            obj["LastAccessed"] = ManagementDateTimeConverter.ToDmtfDateTime(info.LastAccessTime);
            obj["LastModified"] = ManagementDateTimeConverter.ToDmtfDateTime(info.LastWriteTime);
            if (files)
                obj["FileSize"] = (ulong)((FileInfo)info).Length;
            return obj;
        }

        private static bool Matches(ManagementObject obj, WqlCondition condition, string wql)
        {
            object value = obj.Values[condition.Property];
            int compared;
            try
            {
                if (value is ulong)
                    compared = ((ulong)value).CompareTo(ulong.Parse(condition.Value));
                else if (Array.Exists(DateProperties, p => Is(p, condition.Property)))
                    compared = ManagementDateTimeConverter.ToDateTime((string)value)
                        .CompareTo(ManagementDateTimeConverter.ToDateTime(condition.Value));
                else
                    compared = string.Compare((string)value, condition.Value, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentOutOfRangeException)
            {
                throw new ManagementException(ManagementStatus.InvalidQuery, "Invalid query: " + wql);
            }
            switch (condition.Operator)
            {
                case "=": return compared == 0;
                case "<>":
                case "!=": return compared != 0;
                case "<": return compared < 0;
                case ">": return compared > 0;
                case "<=": return compared <= 0;
                default: return compared >= 0;
            }
        }

        private static ManagementObject Select(ManagementObject obj, List<string> properties)
        {
            if (properties.Count == 0)
                return obj;
            ManagementObject selected = new ManagementObject(obj.ClassName);
            foreach (string property in properties)
                selected[property] = obj.Values[property];
            return selected;
        }

        private static void Known(string property, bool files, string wql)
        {
            // Real CIM_DataFile and Win32_Directory have many more properties, such as Extension
            // or FileName; naming any property outside this list, or FileSize on Win32_Directory,
            // throws InvalidQuery here.
            if (!Array.Exists(LogicalFileProperties, p => Is(p, property)) && !(files && Is(property, "FileSize")))
                throw new ManagementException(ManagementStatus.InvalidQuery,
                    "Invalid query (the stand-in has no property " + property + "): " + wql);
        }

        private static string Equality(WqlQuery query, string property)
        {
            WqlCondition condition = query.Conditions.Find(c => c.Operator == "=" && Is(c.Property, property));
            return condition == null ? null : condition.Value;
        }
        #endregion

        #region instances and methods
        /// <summary>Binds Win32_Share.Name='...' to the share kept in memory.</summary>
        public static void Get(ManagementObject obj)
        {
            if (!Is(obj.ClassName, "Win32_Share"))
                throw new ManagementException(ManagementStatus.InvalidClass, "Invalid class: " + obj.ClassName);
            lock (sync)
            {
                ManagementObject share = FindShare(obj);
                foreach (KeyValuePair<string, object> property in share.Values)
                    obj.Values[property.Key] = property.Value;
            }
        }

        public static object Invoke(ManagementObject obj, string method, object[] args)
        {
            // Real StdRegProv reads the registry; here these four methods return 2 whatever the
            // key, and every other StdRegProv method falls through to InvalidMethod.
            if (Is(obj.ClassName, "StdRegProv") && Array.Exists(RegistryMethods, m => Is(m, method)))
                return RegistryNotFound;        // the registry is empty; out-parameters stay null
            if (Is(obj.ClassName, "Win32_Process") && Is(method, "Create"))
            {
                lock (sync)
                {
                    // Process IDs come from a counter that starts at 1001, not from the system,
                    // and are written into the fourth argument, ProcessId.
                    uint id = ++lastProcessId;
                    processes.Add(id, Arg(args, 0) as string);
                    if (args.Length > 3)
                        args[3] = id;
                }
                return Success;
            }
            if (Is(obj.ClassName, "Win32_Share") && Is(method, "Create"))
                return CreateShare(args);
            if (Is(obj.ClassName, "Win32_Share") && Is(method, "Delete"))
            {
                lock (sync)
                    shares.Remove((string)FindShare(obj)["Name"]);
                return Success;
            }
            throw new ManagementException(ManagementStatus.InvalidMethod, "Invalid method: " + obj.ClassName + "." + method);
        }

        // Win32_Share.Create(Path, Name, Type, MaximumAllowed, Description, Password, Access)
        private static uint CreateShare(object[] args)
        {
            string path = Arg(args, 0) as string;
            string name = Arg(args, 1) as string;
            string drive;
            List<string> parts;
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(name))
                return ShareInvalidParameter;
            if (!ToLocal(path, out drive, out parts) || !Directory.Exists(LocalDirectory(parts)))
                return ShareUnknownDirectory;
            ManagementObject share = new ManagementObject("Win32_Share");
            share["Name"] = name;
            share["Path"] = path;
            share["Type"] = Convert.ToUInt32(Arg(args, 2) ?? 0u);
            lock (sync)
            {
                if (shares.ContainsKey(name))
                    return ShareDuplicate;
                shares.Add(name, share);
            }
            return Success;
        }

        private static ManagementObject FindShare(ManagementObject obj)
        {
            ManagementObject share;
            if (obj.Path == null || !Is(obj.Path.KeyName, "Name") || obj.Path.KeyValue == null
                || !shares.TryGetValue(obj.Path.KeyValue, out share))
                throw new ManagementException(ManagementStatus.NotFound, "Not found");
            return share;
        }

        private static object Arg(object[] args, int index)
        {
            return index < args.Length ? args[index] : null;
        }
        #endregion

        #region paths
        // c:\a\b -> drive "c:", parts [a, b]
        private static bool ToLocal(string windowsPath, out string drive, out List<string> parts)
        {
            drive = null;
            parts = null;
            if (windowsPath.Length < 2 || !char.IsLetter(windowsPath[0]) || windowsPath[1] != ':')
                return false;
            drive = windowsPath.Substring(0, 2).ToLowerInvariant();
            parts = Split(windowsPath.Substring(2));
            return true;
        }

        private static List<string> Split(string windowsPath)
        {
            return new List<string>(windowsPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private static string LocalDirectory(List<string> parts)
        {
            return "/" + string.Join("/", parts);
        }
        #endregion

        private static bool Is(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
