/*
 * Finds plugin implementations of the host, host-group, group, schedule-reader and job-factory
 * interfaces under a path, and turns the schedule entries that fall between the previous poll and
 * now into JobQueueItems, one per target host. It also restores hibernated jobs whose marker files
 * in the "hib" folder under ExecPath are due. Job ids come from one static counter, shared by all
 * instances and by the static Create, and raised atomically. InitJobId is meant to run at startup
 * so new ids start above those of hibernated jobs. lastTime carries the window boundary from one
 * poll to the next.
 */
using System;
using System.Collections.Generic;
using System.Management.Instrumentation;

namespace IModule
{
    public class ScheduleRegistrant
    {
        /// <summary>
        /// Shared by every instance and by static Create. Each Interlocked.Increment returns the
        /// new value, so the first id is 1 unless JobId or InitJobId has set a starting point.
        /// </summary>
        static int jobid;
        private string path;
        IHostManager hostManager;
        IHostGroupManager hostGroupManager;
        IGroupManager groupManager;
        IScheduleReader scheduleReader;
        IJobFactory jobFactory;
        /// <summary>
        /// Write-only setter: the next id handed out is value + 1.
        /// </summary>
        public int JobId
        {
            set { jobid = value; }
        }
        public Dictionary<int, int> InitJobId(int id)
        {
            Dictionary<int, int> childCounts;
            // Ids already used by hibernated jobs must not be reused, so the counter starts at the
            // larger of their maximum and id. For example, a hibernated maximum of 42 with id 10
            // sets jobid to 42, and the next job gets 43. The returned map counts hibernated jobs
            // per familyId.
            int scheduleMax = GetMaxJobId(out childCounts);
            if (scheduleMax > id)
                jobid = scheduleMax;
            else
                jobid = id;
            return childCounts;
        }

        /// <summary>
        /// End of the previous poll window. The constructor sets it to the current time, so the
        /// first poll covers only the time since construction.
        /// </summary>
        DateTime lastTime;

        /// <summary>
        /// 実行するプラグインを探す
        /// </summary>
        /// <param name="_path"></param>
        public ScheduleRegistrant(string _path)
        {
            lastTime = DateTime.Now;
            path = _path;
            // CreateManager must run before Init, because Init calls methods on the instances that
            // CreateManager creates.
            CreateManager();
            Init();
        }

        private void CreateManager()
        {
            // Each Find scans the same path for implementations of one interface, keyed by full
            // type name.
            Dictionary<string, PluginInfo<IHostManager>> hostdir = PluginInfo<IHostManager>.Find(path);
            Dictionary<string, PluginInfo<IHostGroupManager>> hostgroupsdir = PluginInfo<IHostGroupManager>.Find(path);
            Dictionary<string, PluginInfo<IGroupManager>> groupdir = PluginInfo<IGroupManager>.Find(path);
            Dictionary<string, PluginInfo<IScheduleReader>> scheduledir = PluginInfo<IScheduleReader>.Find(path);
            Dictionary<string, PluginInfo<IJobFactory>> jobdir = PluginInfo<IJobFactory>.Find(path);
            // The plugins are picked by fixed full type names. A missing name makes the dictionary
            // indexer throw KeyNotFoundException, so the constructor fails.
            hostManager = hostdir["belnoria.LV.WrappedHostManager"].CreateInstance();
            hostGroupManager = hostgroupsdir["belnoria.LV.HostGroupManager"].CreateInstance();
            groupManager = groupdir["belnoria.LV.GroupManager"].CreateInstance();
            scheduleReader = scheduledir["belnoria.LV.ScheduleReader"].CreateInstance();
            jobFactory = jobdir["belnoria.LV.JobFactory"].CreateInstance();
        }

        private void Init()
        {
            try
            {
                // Init runs again on every poll, so the plugins are re-initialised each time. If
                // one Init call throws, the calls after it are skipped for that round and the
                // error is only logged.
                hostManager.Init();
                hostGroupManager.Init();
                groupManager.Init();
                scheduleReader.Init();
                jobFactory.Init();
            }
            catch (Exception ex)
            {
                Logger.Write(this, EventLevel.Error, (uint)ComponentId.ScheduleRegistrant,
                    null, null, null, null, null,
                    ex.Message,
                    ex.StackTrace,
                    null, null, null);
            }
        }

        /// <summary>
        /// スケジュール時刻を調べて実行すべき日時なら呼び出し側に届ける。
        /// </summary>
        /// <returns></returns>
        public JobQueueItem[] JobTimer2()
        {

            List<JobQueueItem> list = new List<JobQueueItem>();

            DateTime now = DateTime.Now;
            // Keeps a window from crossing midnight. If the last poll did not end at 23:59:59.999
            // and the day has changed, now is clamped to the end of lastTime's day. For example,
            // lastTime 23:58 and now 00:01 give a window up to 23:59:59.999; the next call starts
            // from that boundary and then runs up to the real time.
            if (lastTime.Hour != 23 || lastTime.Minute != 59 || lastTime.Second != 59 || lastTime.Millisecond != 999)
            {
                if (now.Day != lastTime.Day)
                    now = new DateTime(lastTime.Year, lastTime.Month, lastTime.Day, 23, 59, 59, 999);
            }
            Init();

            // Each schedule item yields one job per listed host id and one per host in each listed
            // group. A non-numeric id makes int.Parse throw, which ends the poll without moving
            // lastTime.
            foreach (ScheduleItem item in scheduleReader.ExtractScedule(lastTime, now))
            {
                for (int i = 0; i < item.targethostId.Length; i++)
                {
                    int targetid = int.Parse(item.targethostId[i]);
                    int templateid = int.Parse(item.templateid);
                    list.Add(CreateJob(templateid, targetid));
                }
                for (int i = 0; i < item.targetgroupId.Length; i++)
                {
                    int groupid = int.Parse(item.targetgroupId[i]);
                    int[] hostids = hostGroupManager.GetGroupHost(groupid);
                    int templateid = int.Parse(item.templateid);
                    for (int j = 0; j < hostids.Length; j++)
                        list.Add(CreateJob(templateid, hostids[j]));
                }
            }
            var dirhibinfo = new System.IO.DirectoryInfo(System.IO.Path.Combine(StaticStrings.ExecPath, "hib"));
            if (dirhibinfo.Exists)
            {
                foreach (var file in dirhibinfo.GetFiles())
                {
                    // Only files ending in "hid.xml" count as hibernation markers. A due job is
                    // marked Restore and hibernate, and its marker is deleted so it is not
                    // restored twice. Any error skips that file silently.
                    if (file.FullName.EndsWith("hid.xml"))
                    {
                        try
                        {
                            var his = HibernateJob.Load(file.FullName);
                            if (his.isTrue(lastTime, now))
                            {
                                JobQueueItem item = JobQueueItem.Load(his.jobxml);
                                item.Status = JobStatus.Restore;
                                item.hibernate = true;
                                list.Add(item);
                                file.Delete();
                            }
                        }
                        catch (Exception ex)
                        {
                            // ハイバーネートファイルが壊れていたら読み飛ばす。
                        }
                    }
                }
            }
            // The end of this window becomes the start of the next, so no minute is checked twice.
            lastTime = now;
            return list.ToArray();
        }

        public JobQueueItem CreateJob(int templateid, int targetid)
        {
            IModule.HostInfo hostInfo = hostManager.newHostInfo(targetid);
            // Interlocked.Increment returns the incremented value, so concurrent calls never get
            // the same id.
            int id = System.Threading.Interlocked.Increment(ref jobid);
            return jobFactory.GetJob(templateid, hostInfo, id);
        }

        /// <summary>
        /// Uses the same shared counter as the instance methods but builds a bare item with no host
        /// or template.
        /// </summary>
        public static JobQueueItem Create()
        {
            int id = System.Threading.Interlocked.Increment(ref jobid);
            return new JobQueueItem(id);
        }

        /// <summary>
        /// スケジュール時刻を調べて実行すべき日時なら呼び出し側に届ける。
        /// </summary>
        /// <returns></returns>
        public JobQueueItem[] JobTimer()
        {
            List<JobQueueItem> list = new List<JobQueueItem>();

            DateTime now = DateTime.Now;

            //前回起動定時時刻より現在時間が大きくなっていることを保証。
            Init();
            // Runs only when the clock has moved past lastTime. Otherwise nothing is returned and
            // lastTime stays put, so the next poll starts from the old boundary. Unlike JobTimer2,
            // there is no midnight clamp, and targets come from the template through CreateJob2
            // rather than from the schedule item.
            if (lastTime < now)
            {
                foreach (ScheduleItem item in scheduleReader.ExtractScedule(lastTime, now))
                {
                    int templateid = int.Parse(item.templateid);
                    foreach (JobQueueItem item2 in CreateJob2(templateid))
                    {
                        list.Add(item2);
                    }
                }

                var dirhibinfo = new System.IO.DirectoryInfo(System.IO.Path.Combine(StaticStrings.ExecPath, "hib"));
                if (dirhibinfo.Exists)
                {
                    foreach (var file in dirhibinfo.GetFiles())
                    {
                        if (file.FullName.EndsWith("hid.xml"))
                        {
                            try
                            {
                                var his = HibernateJob.Load(file.FullName);
                                // If the saved job XML no longer exists, the hibernated job folder
                                // is deleted recursively along with its marker, which discards the
                                // stale record.
                                if (System.IO.File.Exists(his.jobxml))
                                {
                                    // Unlike JobTimer2, this checks the marker against now alone
                                    // rather than the window.
                                    if (his.isTrue(now))
                                    {
                                        JobQueueItem item = JobQueueItem.Load(his.jobxml);
                                        item.Status = JobStatus.Restore;
                                        item.hibernate = true;
                                        // CountUp is cleared on the restored item before it is
                                        // queued.
                                        item.CountUp = false;
                                        string active_path = System.IO.Path.Combine(StaticStrings.ExecPath, IModule.StaticStrings.ActiveJob);
                                        string new_jobfolder = System.IO.Path.Combine(active_path, item.GetJobFolderName());
                                        System.IO.File.WriteAllText(System.IO.Path.Combine(his.jobfolder, "test2.txt"), "test2");
                                        // The folder is moved into the active-job folder before
                                        // the save, so job_progress.xml is written at the new
                                        // location. The marker is deleted last, so if the move
                                        // fails (for example, because the target exists) the error
                                        // is logged, the marker remains, and the next poll tries
                                        // again.
                                        System.IO.Directory.Move(his.jobfolder, new_jobfolder);
                                        item.Save(System.IO.Path.Combine(new_jobfolder, "job_progress.xml"));
                                        list.Add(item);
                                        file.Delete();
                                    }
                                }
                                else
                                {
                                    if (System.IO.Directory.Exists(his.jobfolder))
                                    {
                                        System.IO.Directory.Delete(his.jobfolder, true);
                                    }
                                    file.Delete();
                                }
                            }
                            catch (Exception ex)
                            {
                                // ハイバーネートファイルが壊れていたら読み飛ばす。
                                Logger.Write(this, EventLevel.Error, (uint)ComponentId.ScheduleRegistrant,
                                    null, null, null, null, null,
                                    ex.Message,
                                    ex.StackTrace,
                                    null, null, null);
                            }
                        }
                    }
                }
                // Updated only inside the branch, so a poll that does nothing leaves the window
                // start unchanged.
                lastTime = now;
            }
            return list.ToArray();
        }
        //
        //ハイバーネートファイルをすべてみて次に配られるIDを決定する
        //
        public int GetMaxJobId(out Dictionary<int, int> childCounts)
        {
            int max = 0;
            childCounts = new Dictionary<int, int>();
            var dirhibinfo = new System.IO.DirectoryInfo(System.IO.Path.Combine(StaticStrings.ExecPath, "hib"));
            if (dirhibinfo.Exists)
            {
                foreach (var file in dirhibinfo.GetFiles())
                {
                    if (file.FullName.EndsWith("hid.xml"))
                    {
                        var his = HibernateJob.Load(file.FullName);
                        // Markers that load as null or point to a missing job XML are skipped and
                        // do not affect max or the counts.
                        if (his != null && System.IO.File.Exists(his.jobxml))
                        {
                            JobQueueItem item = JobQueueItem.Load(his.jobxml);
                            if (max < item.id)
                                max = item.id;
                            if (childCounts.ContainsKey(item.familyId))
                                childCounts[item.familyId]++;
                            else
                                childCounts.Add(item.familyId, 1);
                            HibernateJob.Add(item.targetid, item.templateid, item.familyId);
                        }
                    }
                }
            }
            return max;
        }

        public JobQueueItem[] CreateJob2(int templateid)
        {
            List<JobQueueItem> list = new List<JobQueueItem>();
            string[] targethostids;
            string[] targetgroupids;
            // GetJob2 returns one template job plus the host and group ids it targets, as strings.
            JobQueueItem item = jobFactory.GetJob2(templateid, out targethostids, out targetgroupids);
            for (int i = 0; i < targethostids.Length; i++)
            {
                int id = int.Parse(targethostids[i]);
                // Each host gets its own copy with a fresh id. Unknown hosts return null and are
                // skipped.
                JobQueueItem item2 = CopyJobForHost(id, item);
                if (item2 != null)
                    list.Add(item2);
            }
            for (int i = 0; i < targetgroupids.Length; i++)
            {
                int id = int.Parse(targetgroupids[i]);
                int[] hostids = hostGroupManager.GetGroupHost(id);
                for (int j = 0; j < hostids.Length; j++)
                {
                    JobQueueItem item2 = CopyJobForHost(hostids[j], item);
                    if (item2 != null)
                        list.Add(item2);
                }
            }
            // A template with no targets is queued once as is, with a new id, familyId equal to
            // that id, and previous time looked up with target -1. If targets exist but every host
            // is unknown, the result is empty.
            if (targethostids.Length == 0 && targetgroupids.Length == 0)
            {
                item.id = System.Threading.Interlocked.Increment(ref jobid);
                item.familyId = item.id;
                PutPrevTime(item, -1);
                list.Add(item);
            }
            return list.ToArray();
        }

        private JobQueueItem CopyJobForHost(int targetid, JobQueueItem item)
        {
            // The template item is copied per host before ids are set, so each queued job carries
            // its own id and context values.
            JobQueueItem job = Serializer<JobQueueItem>.Copy(item);
            HostInfo host = hostManager.newHostInfo(targetid);
            if (host != null)
            {
                job.id = System.Threading.Interlocked.Increment(ref jobid);
                // Each host copy starts its own family, so familyId equals the job's new id.
                job.familyId = job.id;
                job.targetid = host.id;
                // The host info and the target and family ids are also stored in the job context
                // under "host", "TargetId" and "FamilyId".
                job.context.Put("host", host);
                job.context.Put("TargetId", job.targetid);
                job.context.Put("FamilyId", job.familyId);
                PutPrevTime(job, job.targetid);
                return job;
            }
            return null;
        }

        /// <summary>
        /// 前回の実行日時：SetTimeCommandが記録したtime/{TemplateId}_{TargetId}.binの更新日時。記録がなければ最小値
        /// </summary>
        private static void PutPrevTime(JobQueueItem item, int targetid)
        {
            // The record path is ExecPath/folder_time/{templateid}_{targetid}.bin. For example,
            // template 5 and target 12 give "5_12.bin", and an untargeted job gives "5_-1.bin".
            string record = System.IO.Path.Combine(StaticStrings.ExecPath, StaticStrings.folder_time,
                string.Format("{0}_{1}.bin", item.templateid, targetid));
            DateTime prev = System.IO.File.Exists(record) ? System.IO.File.GetLastWriteTime(record) : DateTime.MinValue;
            // A missing record gives DateTime.MinValue. The time is stored as text in the current
            // culture's default format.
            item.context.Put(StaticStrings.PrevTime, prev.ToString());
        }

        public HostInfo GetHostInfo(int id)
        {
            return hostManager.GetHostInfo(id);
        }
    }
}
