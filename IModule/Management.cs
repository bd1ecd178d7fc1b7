using System;
using System.IO;
using System.Management;

namespace IModule {
    /// <summary>
    /// 対象PCのWMIクライアント。
    /// root\cimv2 (クエリ・ファイル・プロセス・共有) か root\default (StdRegProv によるレジストリ) に接続する。
    /// </summary>
    public class Management {
        private ManagementScope scope;

        public Management(HostInfo host) : this(host, WMINamespace.CIMV2) {
        }

        public Management(HostInfo host, WMINamespace ns) {
            ConnectionOptions options = new ConnectionOptions();
            //パスワードが空なら資格情報は付けない (Crypt.decrypt は空文字列を復号できない)
            if (!string.IsNullOrEmpty(host.password)) {
                options.Username = host.user;
                options.Password = host.DecryptPass;
            }
            // Any namespace other than Default maps to cimv2. The registry methods use StdRegProv,
            // so they need an instance built with WMINamespace.Default.
            string name = ns == WMINamespace.Default ? "default" : "cimv2";
            scope = new ManagementScope(string.Format(@"\\{0}\root\{1}", host.pc, name), options);
        }

        /// <summary>
        /// WQLクエリを実行する
        /// </summary>
        public ManagementObjectCollection Query(string wql) {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new ObjectQuery(wql));
            return searcher.Get();
        }

        #region レジストリ (StdRegProv)
        /// <summary>
        /// サブキー名の一覧。キーが無ければ空の配列
        /// </summary>
        public string[] RegEnumKey(uint hive, string key) {
            // The third slot receives the subkey names. A null there also yields an empty array.
            object[] args = { hive, key, null };
            if (InvokeRegistry("EnumKey", args) != 0)
                return new string[0];
            return args[2] as string[] ?? new string[0];
        }

        /// <summary>
        /// キーを開けるかどうか
        /// </summary>
        public bool RegCheck(uint hive, string key) {
            // Any nonzero provider code, not only a missing key, counts as not openable.
            return InvokeRegistry("EnumKey", new object[] { hive, key, null }) == 0;
        }

        /// <summary>
        /// 値名の一覧。キーが無ければ空の配列
        /// </summary>
        public string[] RegEnumValues(uint hive, string key) {
            // The fourth slot receives the value types and is discarded.
            object[] args = { hive, key, null, null };
            if (InvokeRegistry("EnumValues", args) != 0)
                return new string[0];
            return args[2] as string[] ?? new string[0];
        }

        /// <summary>
        /// REG_SZ の値。無ければ null
        /// </summary>
        public string RegString(uint hive, string key, string name) {
            object[] args = { hive, key, name, null };
            if (InvokeRegistry("GetStringValue", args) != 0)
                return null;
            return args[3] as string;
        }

        /// <summary>
        /// REG_EXPAND_SZ の値 (環境変数は展開済み)。無ければ null
        /// </summary>
        public string RegStringEX(uint hive, string key, string name) {
            object[] args = { hive, key, name, null };
            if (InvokeRegistry("GetExpandedStringValue", args) != 0)
                return null;
            return args[3] as string;
        }

        /// <summary>
        /// InvokeMethod with an object array copies the out-parameters back into that array, which
        /// is why callers read results from args afterwards. The return value is the provider's
        /// code, 0 on success.
        /// </summary>
        private uint InvokeRegistry(string method, object[] args) {
            ManagementClass registry = new ManagementClass(scope, new ManagementPath("StdRegProv"), null);
            return Convert.ToUInt32(registry.InvokeMethod(method, args));
        }
        #endregion

        /// <summary>
        /// 対象PCにファイルがあるかどうか (CIM_DataFile)
        /// </summary>
        public bool ExistFile(string path) {
            string wql = string.Format("select Name from CIM_DataFile where Name = '{0}'", WQLEscape(path));
            // One row is enough. The using block disposes the collection on that early return.
            using (ManagementObjectCollection col = Query(wql)) {
                foreach (ManagementObject obj in col)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 対象PCでプロセスを起動する (Win32_Process.Create)。戻り値は ReturnValue (0 = 成功)
        /// </summary>
        public uint CreateProcess(string commandLine, string currentDirectory, ManagementBaseObject startupInformation) {
            ManagementClass process = new ManagementClass(scope, new ManagementPath("Win32_Process"), null);
            // The fourth slot receives the new process id, which is not returned.
            object[] args = { commandLine, currentDirectory, startupInformation, null };
            return Convert.ToUInt32(process.InvokeMethod("Create", args));
        }

        /// <summary>
        /// 共有を削除する (Win32_Share.Delete)。共有が無ければ ManagementException (NotFound)
        /// </summary>
        public uint DeleteShare(string name) {
            ManagementObject share = new ManagementObject(scope,
                new ManagementPath(string.Format("Win32_Share.Name='{0}'", WQLEscape(name))), null);
            share.Get();
            return Convert.ToUInt32(share.InvokeMethod("Delete", null));
        }

        /// <summary>
        /// ディスクの共有を作成し、pc\user にフルコントロールを与える (Win32_Share.Create)。
        /// 戻り値は ReturnValue (0 = 成功)。接続の資格情報は HostInfo のものを使うので pass は使わない
        /// </summary>
        public uint CreateShare2(string name, string path, string pc, string user, string pass) {
            ManagementObject trustee = NewInstance("Win32_Trustee");
            trustee["Domain"] = pc;
            trustee["Name"] = user;

            ManagementObject ace = NewInstance("Win32_ACE");
            ace["AccessMask"] = 0x1F01FFu;  //フルコントロール
            ace["AceFlags"] = 3u;           //OBJECT_INHERIT_ACE | CONTAINER_INHERIT_ACE
            ace["AceType"] = 0u;            //許可
            ace["Trustee"] = trustee;

            ManagementObject descriptor = NewInstance("Win32_SecurityDescriptor");
            descriptor["ControlFlags"] = 4u; //SE_DACL_PRESENT
            descriptor["DACL"] = new object[] { ace };

            ManagementClass share = new ManagementClass(scope, new ManagementPath("Win32_Share"), null);
            //Path, Name, Type (0 = ディスク), MaximumAllowed, Description, Password, Access
            object[] args = { path, name, 0u, null, null, null, descriptor };
            return Convert.ToUInt32(share.InvokeMethod("Create", args));
        }

        private ManagementObject NewInstance(string className) {
            return new ManagementClass(scope, new ManagementPath(className), null).CreateInstance();
        }

        /// <summary>
        /// WQLの文字列リテラル用に \ と ' をエスケープする
        /// </summary>
        public static string WQLEscape(string s) {
            // Example: C:\a'b becomes C:\\a\'b. Backslashes are doubled first, so the backslash
            // added before a quote is not doubled again.
            return s.Replace(@"\", @"\\").Replace("'", @"\'");
        }

        /// <summary>
        /// ローカルディスクにあれば true を返し、upper にディスク上の綴り (大文字小文字) でのパスを返す
        /// </summary>
        public static bool GetUpperPath(string path, out string upper) {
            // Each component is replaced by the spelling of its directory entry, while the root is
            // kept as given. Example: c:\windows\SYSTEM32 becomes c:\Windows\System32. A relative
            // path starts from the working directory.
            upper = null;
            if (string.IsNullOrEmpty(path))
                return false;
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string root = Path.GetPathRoot(path);
            string current = root.Length == 0 ? "." : root;
            string result = root;
            int pos = root.Length;
            try {
                while (pos < path.Length) {
                    int end = path.IndexOfAny(separators, pos);
                    if (end < 0)
                        end = path.Length;
                    string name = path.Substring(pos, end - pos);
                    if (name.Length > 0) {
                        // . and .. name no entry, so they are copied unchanged.
                        if (name != "." && name != "..") {
                            name = FindEntry(current, name);
                            if (name == null)
                                return false;
                        }
                        current = Path.Combine(current, name);
                        result += name;
                    }
                    // The separator is copied as typed, so doubled or trailing separators survive.
                    if (end < path.Length)
                        result += path[end];
                    pos = end + 1;
                }
            }
            catch (IOException) {
                return false;
            }
            catch (UnauthorizedAccessException) {
                return false;
            }
            // This checks the whole path, because a path of only a root or dots never reaches
            // FindEntry.
            if (!File.Exists(current) && !Directory.Exists(current))
                return false;
            upper = result;
            return true;
        }

        //directory の中で name に大文字小文字を無視して一致するエントリ名 (完全一致を優先)
        private static string FindEntry(string directory, string name) {
            if (!Directory.Exists(directory))
                return null;
            string found = null;
            foreach (string entry in Directory.GetFileSystemEntries(directory)) {
                string entryName = Path.GetFileName(entry);
                // An exact match wins at once. Otherwise the first case-insensitive match in
                // enumeration order is kept, which decides between names differing only by case.
                if (entryName == name)
                    return entryName;
                if (found == null && string.Equals(entryName, name, StringComparison.OrdinalIgnoreCase))
                    found = entryName;
            }
            return found;
        }
    }
}
