/*
 * Lists a host's files through WMI and splits them into backup jobs. InitialState copies settings
 * from the job context into a serializable State. It pushes each target path onto a directory
 * stack and its counterpart under the previous-date folder onto a hard-link stack. Proceed may
 * first drain the hard-link stack, linking the previous backup's files into today's folder with
 * fsutil. It then walks directories depth first: Search appends each directory's files to fileList
 * and pushes its subdirectories, and Fragment queues a three-step backup job for every FileCount
 * files. State is suspended to ListFileCommand.xml after each directory, so Resume continues from
 * the remaining stacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Management;
using System.Security.Principal;

namespace belnoria.LV.Commands
{
    public class ListFileCommand : DefaultJobCommand
    {
        /// <summary>
        /// All progress lives here so that a suspended run can continue from the serialized copy.
        /// </summary>
        public State state;
        string xmlfilename = "ListFileCommand.xml";

        IModule.Management management;

        public ListFileCommand()
        {
        }

        /// <summary>
        /// pathStack holds directories still to list and hlStack directories still to hard-link.
        /// fileList holds listed files not yet handed to a job, TotalFileCount counts every listed
        /// file and HardinkCount every successful link.
        /// </summary>
        public class State
        {
            public IModule.HostInfo host;
            public List<IModule.FileInfo> fileList;
            public IModule.SerializableCollections.XmlStack<string> pathStack;
            public int FileCount;
            public ulong TotalFileCount;
            public ulong HardinkCount;
            public ulong JobCount;
            public int familyId;
            public bool firstTime;
            public DateTime prevTime;
            public bool preLink;
            public string yesterday;
            public string today;
            public IModule.SerializableCollections.XmlStack<string> hlStack;
            /// <summary>
            /// Counters, flags and paths are set by InitialState, not here.
            /// </summary>
            public void Init()
            {
                fileList = new List<IModule.FileInfo>();
                pathStack = new IModule.SerializableCollections.XmlStack<string>();
                host = new IModule.HostInfo();
                hlStack = new IModule.SerializableCollections.XmlStack<string>();
            }
        }
        public override void Initialize(string jobdirectory, IModule.CommandContext context)
        {
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Initialize, IModule.JobCommandEvents.EventState.Start));
            //ジョブに書かれてる内容をコマンド内にもつ
            Jobdirectory = jobdirectory;
            Context = context;
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Initialize, IModule.JobCommandEvents.EventState.End));
        }
        public override void InitialState()
        {
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.InitialState, IModule.JobCommandEvents.EventState.Start));
            //このコマンド用の状態を作成
            state = new State();
            state.Init();
            //このコマンドで使う情報を抜き出して状態に保存。
            object obj;
            // The host, FamilyId, PrevTime and targetlist values must be present with these types;
            // the casts and parsing throw if one is missing or of another type.
            Context.Get("host", out obj);
            state.host = (IModule.HostInfo)obj;

            Context.Get("FamilyId", out obj);
            state.familyId = (int)obj;

            Context.Get("FileCount", out obj);
            // FileCount is read as text, and missing or unparsable text gives batches of 100
            // files.
            if (!int.TryParse((string)obj, out state.FileCount))
                state.FileCount = 100;

            Context.Get("JobCount", out obj);
            if (!ulong.TryParse((string)obj, out state.JobCount))
                state.JobCount = 0;

            // preHardLink is used only when the key exists, otherwise links are not pre-created;
            // text other than a boolean makes bool.Parse throw.
            if (Context.Get("preHardLink", out obj))
                state.preLink = bool.Parse(obj as string);
            else
                state.preLink = false;

            Context.Get("PrevTime", out obj);
            state.prevTime = DateTime.Parse((string)obj);

            Context.Get("Repository", out obj);
            // Example: Repository R, host pc P, NowDate N and PrevDate M give today R\P\N and
            // yesterday R\P\M.
            string path = Path.Combine(obj as string, state.host.pc);
            Context.Get("NowDate", out obj);
            state.today = Path.Combine(path, obj as string);
            Context.Get("PrevDate", out obj);
            state.yesterday = Path.Combine(path, obj as string);

            // Without a FirstTime entry the run counts as the first one, which turns off both
            // hard-linking and the date filter in Search.
            if (Context.Get("FirstTime", out obj))
                state.firstTime = (bool)obj;
            else
                state.firstTime = true;

            Context.Put("PresentTime", DateTime.Now.ToString());

            PushPath();
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandInitializedEventArgs());
        }

        /// <summary>
        /// Example: target C:\Data pushes C:\Data and yesterday\C\Data, since removing the colon
        /// turns the drive letter into a folder name.
        /// </summary>
        private void PushPath()
        {
            object obj;
            Context.Get("targetlist", out obj);
            List<string> list = obj as List<string>;
            foreach (string path in list)
            {
                state.pathStack.Push(path);

                string primary = Path.Combine(state.yesterday, path.Replace(":", ""));
                state.hlStack.Push(primary);
            }
        }

        public override void Resume()
        {
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Resume, IModule.JobCommandEvents.EventState.Start));
            //ファイルをロードして、この状態から再会
            state = IModule.Serializer<State>.Resume(Path.Combine(Jobdirectory, xmlfilename));
            // A null result from the serializer ends the resume with CanNotResumeException.
            if (state == null)
                throw new IModule.JobCommandExceptions.CanNotResumeException();
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandResumedEventArgs());
        }
        public override void Suspend()
        {
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Suspend, IModule.JobCommandEvents.EventState.Start));
            IModule.Serializer<State>.Suspend(state, Path.Combine(Jobdirectory, xmlfilename));
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandSerializedEventArgs());
        }
        public override void Proceed()
        {
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Proceed, IModule.JobCommandEvents.EventState.Start));
            Check();
            // Hard-linking runs only on later runs with preHardLink set. The state is saved after
            // each popped directory, so a resumed run skips directories already linked.
            if (!state.firstTime && state.preLink)
            {
                while (state.hlStack.Count > 0)
                {
                    string first = state.hlStack.Pop();
                    HardLink(first);
                    Suspend();
                }
            }

            // A new Management for the host is created on every Proceed, including after Resume,
            // because it is not part of the saved state.
            management = new IModule.Management(state.host);
            while (state.pathStack.Count > 0)
            {
                string directory = state.pathStack.Pop();
                Search(directory);
                // Each Fragment call removes FileCount files, so this loop sends full batches
                // until fewer than FileCount remain; those wait for the next directory.
                while (state.fileList.Count >= state.FileCount)
                {
                    Fragment(state.FileCount);
                }
                Suspend();
            }
            // A remainder smaller than a full batch becomes one last job.
            if (state.fileList.Count > 0)
            {
                Fragment(state.fileList.Count);
                Suspend();
            }

            Context.Put("TotalFileCount", state.TotalFileCount);
            Context.Put("JobCount", state.JobCount);
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandProgressEventArgs(510, IModule.EventLevel.Info));
            // The totals are published both to the context and to FileMediator under the family
            // id.
            IModule.FileMediator.Instance.list(state.familyId, state.TotalFileCount);
            IModule.FileMediator.Instance.prehardlink(state.familyId, state.HardinkCount);

            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandDoneEventArgs());
        }

        private void Search(string path)
        {
            try
            {
                // Paths shorter than two characters are ignored. Paths of 248 or more characters
                // are reported as warning 520 and skipped along with their subdirectories.
                if (path.Length < 2)
                    return;
                if (path.Length >= 248)
                {
                    OnRaiseEvent(new IModule.JobCommandEvents.JobCommandProgressEventArgs(520, IModule.EventLevel.Warning, path));
                    return;
                }
                
                //クエリ生成
                string disc = Path.GetPathRoot(path).Replace(@"\", "");
                // Example: for C:\Data the root C:\ gives the drive C: and the rest, \Data, goes
                // through WQLEscape. When the escaped rest is two backslashes, as for the drive
                // root, dir is emptied so the query Path is the root separator alone.
                string dir = IModule.Management.WQLEscape(path.Replace(disc, ""));
                if (dir == "\\\\")
                {
                    dir = "";
                }

                string query;
                string dateappend = "";
                // On later runs with preHardLink set, the name of the previous-date folder is
                // parsed as a date, and only files modified after it are listed. If the name is
                // not a date, no filter is added.
                if (!state.firstTime && state.preLink)
                {
                    string yesterday = Path.GetFileName(state.yesterday);
                    DateTime time;
                    if (DateTime.TryParse(yesterday, out time))
                    {
                        string stringDate = ManagementDateTimeConverter.ToDmtfDateTime(time);
                        dateappend = string.Format("and LastModified > '{0}'", stringDate);
                    }
                }
                
                query = string.Format("select Name, CreationDate, LastAccessed, LastModified, FileSize " +
                        "from CIM_DataFile where Drive = '{0}' and Path = '{1}\\\\' {2} ",
                        disc, dir, dateappend);

                List<IModule.FileInfo> result = new List<IModule.FileInfo>();
                // Up to three passes are made. Rows with any null column are skipped with warning
                // 540 and force another pass. Each pass's complete rows are unioned by name with
                // the earlier ones, so a file seen twice is kept once. After three passes with
                // nulls, the rows gathered so far are used.
                int retry = 3;
                while (retry-- > 0)  //取得カラムにnullがある場合に再実行。3回。
                {
                    List<IModule.FileInfo> temp = new List<IModule.FileInfo>();
                    using (ManagementObjectCollection col = management.Query(query))
                    {
                        if (col != null)
                        {
                            bool rep = false;
                            foreach (ManagementObject obj in col)
                            {
                                IModule.FileInfo info = new IModule.FileInfo();

                                if (obj.Properties["Name"].Value == null ||
                                    obj.Properties["CreationDate"].Value == null ||
                                    obj.Properties["LastAccessed"].Value == null ||
                                    obj.Properties["LastModified"].Value == null ||
                                    obj.Properties["FileSize"].Value == null)
                                {
                                    rep = true;
                                    if (obj.Properties["Name"].Value != null)
                                    {
                                        string name = obj.Properties["Name"].Value.ToString();
                                        OnRaiseEvent(new IModule.JobCommandEvents.JobCommandProgressEventArgs(540, IModule.EventLevel.Warning, name));
                                    }
                                    else
                                        OnRaiseEvent(new IModule.JobCommandEvents.JobCommandProgressEventArgs(540, IModule.EventLevel.Warning));
                                    continue;
                                }

                                info.path = obj.Properties["Name"].Value.ToString();
                                info.created = ManagementDateTimeConverter.ToDateTime(obj.Properties["CreationDate"].Value.ToString());
                                info.access = ManagementDateTimeConverter.ToDateTime(obj.Properties["LastAccessed"].Value.ToString());
                                info.modified = ManagementDateTimeConverter.ToDateTime(obj.Properties["LastModified"].Value.ToString());
                                info.filesize = long.Parse(obj.Properties["FileSize"].Value.ToString());
                                temp.Add(info);
                            }
                            result = new List<IModule.FileInfo>(result.Union(temp, new IModule.FileInfoNameEqualityComparer()));
                            if (!rep) //nullなし
                                break;
                        }
                        else //例外としているが、これと同じ状態の時はクエリの結果が0件だが。もしかするとこれで正しいのか。
                        {
                            // This case neither sets rep nor breaks, so the loop still runs its
                            // remaining passes.
                            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandProgressEventArgs(542, IModule.EventLevel.Warning));
                        }
                    }
                }

                // TotalFileCount counts only files that passed the null check.
                state.TotalFileCount += (ulong)result.Count;
                state.fileList.AddRange(result);
                query = string.Format("select Name from Win32_Directory " +
                                      "where Drive = '{0}' and Path='{1}\\\\'",
                                      disc, dir);

                using (ManagementObjectCollection col = management.Query(query))
                {
                    if (col != null)
                    {
                        foreach (ManagementObject obj in col)
                        {
                            if (obj.Properties["Name"].Value == null)
                            {
                                OnRaiseEvent(new IModule.JobCommandEvents.JobCommandProgressEventArgs(541, IModule.EventLevel.Warning));
                                continue;
                            }
                            string name = obj.Properties["Name"].Value.ToString();
                            // Pushing onto the stack makes the walk depth first: the last
                            // subdirectory found is listed next.
                            state.pathStack.Push(name);
                        }
                    }
                    else
                    {
                        OnRaiseEvent(new IModule.JobCommandEvents.JobCommandProgressEventArgs(542, IModule.EventLevel.Warning));
                    }
                }
            }
            catch (System.Management.ManagementException e)
            {
                // WMI and COM failures become WMIQueryError with code 530 and the native error
                // code; any other error becomes code 530 with its message and stack trace.
                throw new IModule.JobCommandExceptions.JobCommandException(IModule.ExceptionType.WMIQueryError, 530, e.ErrorCode.ToString(), e.Message);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                throw new IModule.JobCommandExceptions.JobCommandException(IModule.ExceptionType.WMIQueryError, 530, e.ErrorCode.ToString(), e.Message);
            }
            catch (Exception ex)
            {
                throw new IModule.JobCommandExceptions.JobCommandException(530, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Each job carries the host, target, repository, date and id values copied from this
        /// command's context, plus a copy of the first files as Result. JobCount counts the jobs
        /// created.
        /// </summary>
        private void Fragment(int max)
        {
            state.JobCount += 1;
            IModule.JobQueueItem item = IModule.ScheduleRegistrant.Create();//生成された時のIDは未定。
            item.name = "バックアップ";
            item._override = "yes";
            item.AddCommand(new IModule.CommandQueueItem("リスト比較", "belnoria.LV.Commands.ExtractBackupTargetCommand", "1ext"));
            item.AddCommand(new IModule.CommandQueueItem("バックアップ", "belnoria.LV.Commands.BackupShareCommand", "2copy"));
            item.AddCommand(new IModule.CommandQueueItem("ハードリンク", "belnoria.LV.Commands.CreateHardLinkCommand", "3hardlink"));

            item.context = new IModule.CommandContext();

            object obj;
            Context.Get("host", out obj);
            item.context.Put("host", obj);
            Context.Get("target", out obj);
            item.context.Put("target", obj);
            Context.Get("Repository", out obj);
            item.context.Put("Repository", obj);
            Context.Get("NowDate", out obj);
            item.context.Put("NowDate", obj);
            Context.Get("PrevDate", out obj);
            item.context.Put("PrevDate", obj);

            // Example: with max 100 and 250 files, c is 100; with max 100 and 40 files, c is 40.
            int c = max > state.fileList.Count ? state.fileList.Count : max;
            item.context.Put("Result", new List<IModule.FileInfo>(state.fileList.GetRange(0, c)));

            Context.Get("TargetId", out obj);
            item.context.Put("TargetId", obj);
            // TargetId and TemplateId must be ints in the context, or the cast throws.
            item.targetid = (int)obj;

            Context.Get("TemplateId", out obj);
            item.context.Put("TemplateId", obj);
            item.templateid = (int)obj;

            Context.Get("FamilyId", out obj);//id
            item.context.Put("FamilyId", obj);


            // Retries every 10 seconds with no limit until the job is accepted. The files leave
            // fileList only after acceptance, so they are dropped only once queued.
            while (Operator.AppendBackupJob(item) == false)
            {
                System.Threading.Thread.Sleep(10 * 1000);
            }
            state.fileList.RemoveRange(0, c);
        }

        /// <summary>
        /// Links each file of a previous-date directory to the same relative path under today's
        /// folder, creating folders as needed. Subdirectories are pushed onto hlStack for later
        /// calls instead of recursing.
        /// </summary>
        private void HardLink(string path)
        {
            if (!Directory.Exists(path))
                return;
            DirectoryInfo di = new DirectoryInfo(path);
            foreach (FileInfo fi in di.GetFiles())
            {
                string first = fi.FullName;
                // Example: with yesterday R\P\M and today R\P\N, R\P\M\C\Data\a.txt maps to
                // R\P\N\C\Data\a.txt; fsutil takes the new link first and the existing file
                // second.
                string second = first.Replace(state.yesterday, state.today);
                string arg = string.Format("hardlink create \"{0}\" \"{1}\"", second, first);
                string dir = Path.GetDirectoryName(second);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                System.Diagnostics.ProcessStartInfo psInfo = new System.Diagnostics.ProcessStartInfo();
                psInfo.FileName = "fsutil";
                psInfo.Arguments = arg;
                psInfo.CreateNoWindow = true;
                psInfo.UseShellExecute = false;
                psInfo.RedirectStandardError = true;

                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psInfo))
                {
                    // Standard error is drained before waiting so the child cannot block on a full
                    // pipe.
                    proc.StandardError.ReadToEnd();
                    // A link that takes over five seconds is killed and reported as 549, and a
                    // nonzero exit is reported as 550; neither counts toward HardinkCount.
                    bool ret = proc.WaitForExit(5 * 1000);
                    if (!ret)
                    {
                        proc.Kill();
                        OnRaiseEvent(new IModule.JobCommandEvents.JobCommandProgressEventArgs(549, IModule.EventLevel.Error));
                        continue;
                    }
                    if (proc.ExitCode != 0)
                    {
                        OnRaiseEvent(new IModule.JobCommandEvents.JobCommandProgressEventArgs(550, IModule.EventLevel.Error));
                        continue;
                    }
                }
                state.HardinkCount++;
            }
            foreach (System.IO.DirectoryInfo d in di.GetDirectories())
            {
                state.hlStack.Push(d.FullName);
            }
        }

        /// <summary>
        /// Nothing is undone: queued jobs and created links stay.
        /// </summary>
        public override void Roleback()
        {
        }

        public override string Name
        {
            get { return "ListFileCommand"; }
        }
    }
}
