/*
 * Records each host's backup state in two places: a shared BackupStatus.xml holding the latest
 * status per host, and a per-host history file in the log folder listing status changes. The
 * public status methods all pass through Output. Output first replaces the host's entry in the
 * shared file and then updates its history, both under the same static lock. Both stores are
 * loaded lazily on the first write, so until one status has been written in this process
 * LastStatus reports None and ReStart does nothing. History entries older than the rotation window
 * are pruned whenever a new entry is appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
using IModule;
using System.Threading;

namespace belnoria.LV
{
    /// <summary>
    /// Statuses are persisted as their integer values, from Stop = 0 to None = 6, so reordering or
    /// inserting members changes how existing files are read.
    /// </summary>
    public enum PBACKStatusEnum
    {
        Stop,           //停止
        Active,         //起動中
        NormalEnd,      //正常終了
        Abend,          //異常終了
        NotConnect,     //ホストコンテナ停止
        Retry,          //リトライ中
        None,           //まだ検査なし
    }
    /// <summary>
    /// One history entry: STATUS holds a PBACKStatusEnum value as an int, and TIME is the moment
    /// that status was last reported.
    /// </summary>
    public class StatusHistory
    {
        [XmlAttribute]
        public int STATUS;
        [XmlAttribute]
        public DateTime TIME;
    }
    /// <summary>
    /// Wraps a host's history list for XML serialization, and its members forward straight to the
    /// list. Last throws on an empty history, and GetAt and RemoveAt throw on an index outside
    /// 0..Count-1.
    /// </summary>
    public class History
    {
        public int hostid;
        [XmlElement("ArrayOfStatusHistory", Form = XmlSchemaForm.Unqualified)]
        public List<StatusHistory> history;
        public History(int id)
        {
            hostid = id;
            history = new List<StatusHistory>();
        }
        /// <summary>
        /// Leaves history null until the serializer fills it, so calling members on an instance
        /// built this way without deserialization throws.
        /// </summary>
        public History() { } //シリアライズ用
        public StatusHistory Last()
        {
            return history.Last();
        }
        public StatusHistory GetAt(int n)
        {
            return history[n];
        }
        public void RemoveAt(int p)
        {
            history.RemoveAt(p);
        }
        public void Add(StatusHistory item)
        {
            history.Add(item);
        }
        public int Count
        {
            get
            {
                return history.Count;
            }
        }
    }

    public class BackupStatusOutput
    {
        /// <summary>
        /// Guards both statuslist and historyDict: writers take the write lock and LastStatus takes
        /// the read lock.
        /// </summary>
        static ReaderWriterLockSlim rwlock = new ReaderWriterLockSlim();
        /// <summary>
        /// In-memory copy of BackupStatus.xml, loaded by the first Output call and kept for the
        /// rest of the process.
        /// </summary>
        static IModule.BACKUPSTATUS statuslist = null;
        //[host.id, []]
        static Dictionary<int, List<StatusHistory>> historyDict = null;


        /// <summary>
        /// Retention window for history entries, 14 days unless SetRotate changes it.
        /// </summary>
        static TimeSpan history = new TimeSpan(14, 0, 0, 0);
        static string LogPath = Path.Combine(IModule.StaticStrings.ExecPath, "log");
        public static void Active(IModule.HostInfo host)
        {
            Output(host, PBACKStatusEnum.Active, DateTime.Now);
        }
        public static void NormalEnd(IModule.HostInfo host)
        {
            Output(host, PBACKStatusEnum.NormalEnd, DateTime.Now);
        }
        public static void Abend(IModule.HostInfo host)
        {
            Output(host, PBACKStatusEnum.Abend, DateTime.Now);
        }
        public static void NotConnect(IModule.HostInfo host)
        {
            Output(host, PBACKStatusEnum.NotConnect, DateTime.Now);
        }

        public static void Retry(IModule.HostInfo host)
        {
            Output(host, PBACKStatusEnum.Retry, DateTime.Now);
        }

        /// <summary>
        /// Writes Active only when the host already has a recorded status other than Retry, so an
        /// unknown host or one still retrying is left unchanged.
        /// </summary>
        public static void ReStart(IModule.HostInfo host)
        {
            PBACKStatusEnum current = LastStatus(host);
            if (current != PBACKStatusEnum.Retry && current != PBACKStatusEnum.None)
                Output(host, PBACKStatusEnum.Active, DateTime.Now);
        }
        /// <summary>
        /// Scans the loaded entries for the host's id and converts the stored STATUS text back to
        /// the enum; Enum.Parse accepts the numeric string that Output writes. Returns None when
        /// nothing is loaded or the host has no entry.
        /// </summary>
        private static PBACKStatusEnum LastStatus(IModule.HostInfo host)
        {
            if (statuslist == null) //ロードしてないので
                return PBACKStatusEnum.None;
            rwlock.EnterReadLock();
            try
            {
                if (statuslist.Items != null)
                {
                    string hostid = host.id.ToString();
                    foreach (IModule.BACKUPSTATUSHOST backup in statuslist.Items)
                    {
                        if (backup.id == hostid)
                        {
                            return (PBACKStatusEnum)Enum.Parse(typeof(PBACKStatusEnum), backup.STATUS);
                        }
                    }
                }
            }
            finally
            {
                rwlock.ExitReadLock();
            }
            return PBACKStatusEnum.None;
        }
        private static bool Exist(IModule.HostInfo host)
        {
            PBACKStatusEnum current = LastStatus(host);
            if (current == PBACKStatusEnum.None)
                return false;
            return true;
        }
        /// <summary>
        /// The first call takes and releases the write lock itself before this method takes it
        /// again for the history, so the two updates are separate steps and another thread may run
        /// between them.
        /// </summary>
        private static void Output(IModule.HostInfo host, PBACKStatusEnum status, DateTime time)
        {
            Output(
                new IModule.BACKUPSTATUSHOST()
                {
                    id = host.id.ToString(),
                    FINISHTIME = time,
                    STATUS = ((int)status).ToString()
                }
            );

            rwlock.EnterWriteLock();
            try
            {
                HistoryAdd(host, time, status);
            }
            finally
            {
                rwlock.ExitWriteLock();
            }
        }//Output

        public static void SetRotate(TimeSpan time)
        {
            history = time;
        }

        //対象がリトライ中(リトライ2回目以降)に対象がダウンした場合も考慮(再起動は起きない)
        //1回目のリトライに失敗してWMIArginedErrStopは書かれているがSTATUSにNormalEndが残っている
        private static void HistoryAdd(IModule.HostInfo host, DateTime time, PBACKStatusEnum status)
        {
            // Runs under the write lock taken in Output. The first change for a host loads its
            // history file, or starts an empty list if the file cannot be read, and caches it for
            // later calls.
            if (historyDict == null)
                historyDict = new Dictionary<int, List<StatusHistory>>();
            if (historyDict.ContainsKey(host.id) == false)
            {
                string path = Path.Combine(LogPath, host.pc + "_" + host.id + ".xml");//LogPath内に秘書.ToString内の数字"_"対象ID".xml"
                List<StatusHistory> temp;
                if (Serializer<List<StatusHistory>>.TryDeserialize(path, out temp))
                {
                    historyDict.Add(host.id, temp);
                }
                else
                {
                    historyDict.Add(host.id, new List<StatusHistory>());//空として新規作成
                }
            }

            List<StatusHistory> statuslist = historyDict[host.id];

            //リトライ2回目以降対策
            //稼動中NotConnect->最後にNotConnectアリ->消去
            if (status == PBACKStatusEnum.NotConnect && statuslist.Count > 0 && statuslist.Last().STATUS == (int)PBACKStatusEnum.Active &&
                (statuslist.Count - 2 >= 0 && statuslist[statuslist.Count - 2].STATUS == (int)PBACKStatusEnum.NotConnect)
                )
            {
                // Example: the history ends NotConnect@10:00, Active@10:05 and NotConnect arrives
                // at 10:10; the Active entry is dropped and the NotConnect entry's time becomes
                // 10:10, leaving one entry instead of an alternating run.
                statuslist.RemoveAt(statuslist.Count - 1);
                statuslist.Last().TIME = time;
                SaveHistory(host);
                return;
            }

            if (statuslist.Count == 0)
            {
                StatusHistory newhistory = new StatusHistory();
                newhistory.TIME = time;
                newhistory.STATUS = (int)status;
                statuslist.Add(newhistory);
                // Pruning compares against the current clock rather than the reported time, and
                // happens only when an entry is appended.
                statuslist.RemoveAll(x => DateTime.Now - x.TIME > history);
            }
            else if (statuslist.Last().STATUS != (int)status)
            {
                if (statuslist.Last().STATUS == (int)PBACKStatusEnum.Retry && status == PBACKStatusEnum.Active)//リトライ中->起動中 = リトライ回数が尽きて起動
                {
                    statuslist.Last().TIME = time;
                    //追加ではなく時間の上書き
                }
                else
                {
                    StatusHistory newhistory = new StatusHistory();
                    newhistory.TIME = time;
                    newhistory.STATUS = (int)status;
                    statuslist.Add(newhistory);
                    statuslist.RemoveAll(x => DateTime.Now - x.TIME > history);
                }
            }
            else
            {
                // A repeated status only refreshes the last entry's time, so consecutive identical
                // reports collapse into one entry.
                statuslist.Last().TIME = time;
            }
            SaveHistory(host);
        }

        //別スレッドにして非同期処理すると、書込み途中のperilファイルを読みこむ可能性がある
        private static void SaveHistory(IModule.HostInfo host)
        {
            // Creates the log folder on demand and overwrites pc_id.xml with the whole cached
            // list. It reads historyDict, so it must run under the write lock.
            if (!Directory.Exists(LogPath))
            {
                Directory.CreateDirectory(LogPath);
            }
            string filepath = Path.Combine(LogPath, host.pc + "_" + host.id + ".xml");
            Serializer<List<StatusHistory>>.Serialize(historyDict[host.id], filepath);
        }

        /// <summary>
        /// Loads BackupStatus.xml on first use, or starts an empty set if it cannot be read, then
        /// rebuilds the Items array.
        /// </summary>
        private static void Output(IModule.BACKUPSTATUSHOST newstatus)
        {
            string xmlfilepath = Path.Combine(IModule.StaticStrings.ExecPath, "BackupStatus.xml");
            rwlock.EnterWriteLock();
            try
            {
                if (statuslist == null)
                {
                    bool ok = Serializer<IModule.BACKUPSTATUS>.TryDeserialize(xmlfilepath, out statuslist);
                    if (!ok)
                        statuslist = new IModule.BACKUPSTATUS();    //なかった場合は新規作成
                }

                //Nullチェック回避。
                List<IModule.BACKUPSTATUSHOST> backuplist = new List<IModule.BACKUPSTATUSHOST>();
                // Entries keep their order: a host already present is replaced in place and every
                // other host is copied. add stays true only if no entry matched, in which case the
                // new entry goes at the end.
                bool add = true;
                if (statuslist.Items != null)
                {
                    foreach (IModule.BACKUPSTATUSHOST item in statuslist.Items)
                    {
                        if (item.id != newstatus.id)
                        {
                            backuplist.Add(item);
                        }
                        else
                        {
                            add = false;
                            backuplist.Add(newstatus);
                        }
                    }
                }

                if (add == true)
                    backuplist.Add(newstatus);

                statuslist.Items = backuplist.ToArray(); //配列化
                Serializer<IModule.BACKUPSTATUS>.Serialize(statuslist, xmlfilepath);
            }
            finally
            {
                rwlock.ExitWriteLock();
            }
        }
    }
}
