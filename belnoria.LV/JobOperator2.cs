/*
 * Dispatches queued jobs to a fixed pool of JobOperator workers and does the bookkeeping when a
 * worker reports a start, completion, abort or hibernation. Do hands a job to the first idle
 * worker on the thread pool. The static handlers log each event and update backup status per host.
 * When the Mediator reports a job's whole family finished, they write family and file-count
 * summaries. The done, abort and hibernate handlers return their worker to WAIT so Do can reuse
 * it. Pool, spooler and mediator are static, so building a second JobOperator2 replaces them for
 * every instance.
 */
using System;
using System.Threading;
using System.IO;
using System.Collections.Generic;

namespace belnoria.LV
{
    public class JobOperator2 : IModule.IJobOperator
    {
        public event IModule.JobOperatorEvents.JobStartEventHandler Start;
        public event IModule.JobOperatorEvents.JobDoneEventHandler Done;
        public event IModule.JobOperatorEvents.JobHibernatedEventHandler Hibernated;
        public event IModule.JobOperatorEvents.JobErroredEventHandler Errored;
        public event IModule.JobOperatorEvents.JobAbortedEventHandler Aborted;

        private static IModule.JobOperator[] jobOperators;
        private static IModule.JobSpooler spooler;

        private static IModule.Mediator family;

        /// <summary>
        /// Each worker gets its array index as operator id, plus the executable path and the shared
        /// spooler, and reports back through the four static handlers subscribed here.
        /// </summary>
        public JobOperator2(int opNum, IModule.JobSpooler spooler)
        {
            family = new IModule.Mediator();

            JobOperator2.spooler = spooler;
            jobOperators = new IModule.JobOperator[opNum];
            for (int i = 0; i < opNum; i++)
            {
                jobOperators[i] = new IModule.JobOperator(i, IModule.StaticStrings.ExecPath, spooler);
                jobOperators[i].Start += new IModule.JobOperatorEvents.JobStartEventHandler(jobOperator_Start);
                jobOperators[i].Done += new IModule.JobOperatorEvents.JobDoneEventHandler(jobOperator_Done);
                jobOperators[i].Aborted += new IModule.JobOperatorEvents.JobAbortedEventHandler(jobOperator_Aborted);
                jobOperators[i].Hibernated += new IModule.JobOperatorEvents.JobHibernatedEventHandler(jobOperator_Hibernated);
            }
        }
        public void Do(IModule.JobQueueItem job)
        {
            // Scans in index order and takes the first worker in WAIT; if none is idle, the method
            // returns without dispatching the job.
            for (int i = 0; i < jobOperators.Length; i++)
            {
                if (jobOperators[i].Status == IModule.JobOperator.STATUSCODE.WAIT)
                {

                    // Marking ACTIVE before queueing keeps a later Do call from choosing the same
                    // worker; the spooler learns the job is active before the work item runs Do2
                    // on a pool thread.
                    jobOperators[i].Status = IModule.JobOperator.STATUSCODE.ACTIVE;
                    spooler.JobActive(job);

                    IModule.MyConsole.WriteLine("op[{0}]: Active Job[{4}][{1}] target:{2} name:{3}", i, job.id, job.targetid, job.name, job.familyId);

                    ThreadPool.QueueUserWorkItem(jobOperators[i].Do2, job);
                    break;
                }
            }
        }

        static void jobOperator_Start(object sender, IModule.JobOperatorEvents.JobStartEventArgs e)
        {
            IModule.JobQueueItem item = e.Item;

            // A fresh start logs 1001, and only a family's root job (id equal to familyId) whose
            // name has the backup prefix also logs 100 and marks the host active. A resumed
            // hibernated job logs 1002 and marks the host restarted for any backup-prefixed job,
            // root or not.
            if (!item.hibernate)
            {
                IModule.Logger.Write(sender, IModule.EventLevel.Info, 1001,
                item.familyId, item.id, item.name, item.templateid, item.targetid, null, null, null, null, null);

                if (item.id == item.familyId
                && item.name.StartsWith("バックアップ"))
                {
                    IModule.Logger.Write(sender, IModule.EventLevel.Info, 100,
                    item.familyId, null, item.name, item.templateid, item.targetid, null, null, null, null, null);
                    BackupStatusOutput.Active((IModule.HostInfo)item.context.Get2("host"));
                }
            }
            else
            {
                IModule.Logger.Write(sender, IModule.EventLevel.Info, 1002,
                item.familyId, item.id, item.name, item.templateid, item.targetid, null, null, null, null, null);
                if (item.name.StartsWith("バックアップ"))
                    BackupStatusOutput.ReStart((IModule.HostInfo)item.context.Get2("host"));
            }
        }
        static void jobOperator_Aborted(object sender, IModule.JobOperatorEvents.JobAbortedEventArgs e)
        {
            IModule.JobOperator o = (IModule.JobOperator)sender;
            IModule.JobQueueItem job = e.Item;

            IModule.MyConsole.WriteLine("op[{0}]: Abort job[{1}][{2}]", o.opId, job.familyId, job.id);

            // AbortJob returning true is treated as the family being finished, which triggers the
            // summary: job counts go into str, then file counts are added when FileMediator has
            // them.
            if (family.AbortJob(job.familyId))
            {
                IModule.MyConsole.WriteLine("job[{0}]end", job.familyId);

                // The Mediator fills JobCounter with the family's done and aborted job counts.
                IModule.JobCounter jc;
                jc = new IModule.JobCounter();
                family.GetJobCount(job.familyId, ref jc);
                string str;
                str = string.Format("正常終了:{0} 中止:{1} ", jc.Done, jc.Abort);

                IModule.FileCounter fc;
                fc = new IModule.FileCounter();
                bool bFilecounter = IModule.FileMediator.Instance.GetFileCount(job.familyId, ref fc);
                string strcnt = "";

                if (bFilecounter)
                {
                    IModule.EventLevel el;

                    string strtmp = "";
                    IModule.HostInfo host = (IModule.HostInfo)job.context.Get2("host");
                    // connected false means the family never reached the host; it is reported as
                    // NotConnect with a fixed message instead of counts.
                    if (fc.connected) 
                    {
                        // Placeholder {5}, the prehardlink count, is printed first, so the
                        // argument order differs from the text order.
                        strcnt = string.Format("ハードリンク数:{5} リスティング数:{0} \r\nバックアップ数:{1} ハードリンク数:{2} 既に存在していたファイル:{3} バックアップできないファイル:{4}", fc.listfile, fc.backup, fc.hardlink, fc.exist, fc.Unable, fc.prehardlink);
                        // strtmp breaks failures down by cause: lock, access rights, argument,
                        // missing file, folder or drive, and path too long.
                        strtmp = string.Format("(ロック:{0} アクセス権:{1} 引数:{2} ファイルなし:{3} フォルダなし:{4} ドライブなし:{5} パス長い:{6})", fc.FileLock, fc.UnauthorizedAccess, fc.Argument, fc.FileNotFound, fc.DirectoryNotFound, fc.DriveNotFound, fc.PathTooLong);

                        if (fc.IsOK())
                        {
                            el = IModule.EventLevel.Info;
                            BackupStatusOutput.NormalEnd(host);
                        }
                        else
                        {
                            el = IModule.EventLevel.Warning;
                            BackupStatusOutput.Abend(host);

                            string backupFolder;
                            // When the file counts are not OK, the backup folder gets an _NG
                            // suffix, which GetPrevDirectoryCommand excludes from previous-folder
                            // candidates but still purges by age.
                            if (BackupJobQueueItem.GetBackupFolder(job, out backupFolder))
                            {
                                Directory.Move(backupFolder, backupFolder + "_NG");
                            }
                        }
                    }
                    else
                    {
                        el = IModule.EventLevel.Warning;
                        strcnt = "一度も接続できませんでした";
                        BackupStatusOutput.NotConnect(host);
                    }

                    // The family's file counters are dropped once they have been summarized.
                    IModule.FileMediator.Instance.Remove(job.familyId);

                    IModule.Logger.Write(sender, el, 1012,
                        job.familyId, null, job.name, job.templateid, job.targetid, strcnt, strtmp, IModule.EventMessage.GetMessage(1012, job), null, null);
                }

                IModule.Logger.Write(sender, IModule.EventLevel.Info, 1011,
                job.familyId, null, job.name, job.templateid, job.targetid, str, null, IModule.EventMessage.GetMessage(1011, job), null, null);

                // The family entry is removed only after its counts have been logged.
                family.Remove(job.familyId);
            }
            // Every aborted job, whether or not its family finished, is ended, logged as warning
            // 1020 and deleted from the spooler before its worker goes back to WAIT.
            spooler.EndJob(job);

            IModule.Logger.Write(sender, IModule.EventLevel.Warning, 1020, job.familyId, job.id, job.name, job.templateid, job.targetid, null, null, IModule.EventMessage.GetMessage(1020, job), null, null);

            spooler.DeleteJob(job);


            o.Status = IModule.JobOperator.STATUSCODE.WAIT;
        }

        /// <summary>
        /// Hibernation ends the job in the spooler and logs 1020 but neither deletes the job nor
        /// touches the family; backup-prefixed jobs are marked for retry.
        /// </summary>
        static void jobOperator_Hibernated(object sender, IModule.JobOperatorEvents.JobHibernatedEventArgs e)
        {
            IModule.JobOperator o = (IModule.JobOperator)sender;
            IModule.JobQueueItem job = e.Item;

            IModule.MyConsole.WriteLine("op[{0}]: End job[{1}]", o.opId, job.id);
            if (job.name.StartsWith("バックアップ"))
                BackupStatusOutput.Retry((IModule.HostInfo)job.context.Get2("host"));
            spooler.EndJob(job);
            IModule.Logger.Write(sender, IModule.EventLevel.Warning, 1020, job.familyId, job.id, job.name, job.templateid, job.targetid, null, null, IModule.EventMessage.GetMessage(1020, job), null, null); 
            o.Status = IModule.JobOperator.STATUSCODE.WAIT;
        }

        /// <summary>
        /// Logs 1010 for each completed job before checking whether its family is finished.
        /// </summary>
        static void jobOperator_Done(object sender, IModule.JobOperatorEvents.JobDoneEventArgs e)
        {
            IModule.JobOperator o = (IModule.JobOperator)sender;
            IModule.JobQueueItem job = e.Item;

            IModule.MyConsole.WriteLine("op[{0}]: Done job[{1}][{2}]", o.opId, job.familyId, job.id);

            IModule.Logger.Write(sender, IModule.EventLevel.Info, 1010,
                job.familyId, job.id, job.name, job.templateid, job.targetid, null, null, IModule.EventMessage.GetMessage(1010, job), null, null);

            // Builds the same family summary as the abort path, reached through EndJob instead of
            // AbortJob.
            if (family.EndJob(job.familyId))
            {
                IModule.MyConsole.WriteLine("job[{0}]end", job.familyId);
                
                IModule.JobCounter jc = new IModule.JobCounter();
                family.GetJobCount(job.familyId, ref jc);
                string str = string.Format("正常終了:{0} 中止:{1} ", jc.Done, jc.Abort);

                IModule.FileCounter fc;
                fc = new IModule.FileCounter();
                bool bFilecounter = IModule.FileMediator.Instance.GetFileCount( job.familyId, ref fc );
                string strcnt = "";

                if(bFilecounter)                
                {
                    IModule.EventLevel el;

                    string strtmp = "";
                    IModule.HostInfo host = (IModule.HostInfo)job.context.Get2("host");
                    if (fc.connected) 
                    {
                        strcnt = string.Format("ハードリンク数:{5} リスティング数:{0} \r\nバックアップ数:{1} ハードリンク数:{2} 既に存在していたファイル:{3} バックアップできないファイル:{4}", fc.listfile, fc.backup, fc.hardlink, fc.exist, fc.Unable, fc.prehardlink);
                        strtmp = string.Format("(ロック:{0} アクセス権:{1} 引数:{2} ファイルなし:{3} フォルダなし:{4} ドライブなし:{5} パス長い:{6})", fc.FileLock, fc.UnauthorizedAccess, fc.Argument, fc.FileNotFound, fc.DirectoryNotFound, fc.DriveNotFound, fc.PathTooLong);

                        if (fc.IsOK())
                        {
                            el = IModule.EventLevel.Info;
                            BackupStatusOutput.NormalEnd(host);
                        }
                        else
                        {
                            el = IModule.EventLevel.Warning;
                            BackupStatusOutput.Abend(host);

                            string backupFolder;
                            if (BackupJobQueueItem.GetBackupFolder(job, out backupFolder))
                            {
                                Directory.Move(backupFolder, backupFolder + "_NG");
                            }
                        }
                    }
                    else
                    {
                        el = IModule.EventLevel.Warning;
                        strcnt = "一度も接続できませんでした";
                        BackupStatusOutput.NotConnect(host);
                    }

                    IModule.FileMediator.Instance.Remove(job.familyId);

                    IModule.Logger.Write(sender, el, 1012,
                        job.familyId, null, job.name, job.templateid, job.targetid, strcnt, strtmp, IModule.EventMessage.GetMessage(1012, job), null, null);
                }
                IModule.Logger.Write(sender, IModule.EventLevel.Info, 1011,
                job.familyId, null, job.name, job.templateid, job.targetid, str, null, IModule.EventMessage.GetMessage(1011, job), null, null);

                family.Remove(job.familyId);
            }
            spooler.EndJob(job);
            // Unlike the abort path, the worker goes to WAIT before DeleteJob, so Do can pick it
            // while the finished job is still being deleted.
            o.Status = IModule.JobOperator.STATUSCODE.WAIT;

            /*
             * 最後に消す
             * 
             * 本当はJobFinishedで消したいんだけど、
             * csvを書き出せずに終了していった場合、消せないファイルがたまるようだ。。。
             * 
             * さんざん調べたけど理由が思いつかないうえに再現性が悪い。。。
             */
            spooler.DeleteJob(job);
        }
    }
}
