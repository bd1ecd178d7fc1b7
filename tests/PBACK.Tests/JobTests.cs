/*
 * Covers the job layer end to end. A JobQueueItem written to XML and loaded back keeps its ids,
 * command list and typed context values. Resume turns a bad file into null. GetCatch picks an
 * exception handler by the exception's full class name before the "default" entry. JobSpooler
 * limits and orders queued jobs and keeps a wait file per job. JobOperator hibernates a refused
 * job, two Mediator instances share one family count, and LogControl applies allow and deny blocks
 * per log level. Several tests write under StaticStrings.ExecPath and remove what they made in
 * finally blocks, so later runs start clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IModule;
using IModule.JobCommandExceptions;
using IModule.JobSpoolerEvents;
using Xunit;
using FileInfo = IModule.FileInfo;

namespace PBACK.Tests
{
    /// <summary>
    /// Round-trip and handler lookup checks for a single JobQueueItem, with no spooler or operator
    /// involved.
    /// </summary>
    public class JobQueueItemTests
    {
        [Fact]
        public void JobIsReadBackWithItsContextAndCommands()
        {
            // The constructor id and familyId together make the job folder name, read back below
            // as "3_7": family first, then id.
            JobQueueItem job = new JobQueueItem(7);
            job.familyId = 3;
            job.name = "バックアップ";
            job.AddCommand(new CommandQueueItem("リスト", "belnoria.LV.Commands.ListFileCommand", "list"));
            job.AddCommand(new CommandQueueItem("リンク", "belnoria.LV.Commands.CreateHardLinkCommand", "link"));
            // Marking the first command Done checks that per-command status survives the round
            // trip, not just the names.
            job.GetCommands()[0].status = CommandStatus.Done;
            // Each value goes in with its own type: HostInfo, a FileInfo list, int, ulong, bool
            // and a string list. The casts after Load would throw if any came back as another
            // type.
            job.context.Put("host", new HostInfo(2, "pc01", "admin", "secret"));
            job.context.Put("Result", new List<FileInfo> { new FileInfo { path = @"c:\a.txt", filesize = 10 } });
            job.context.Put("TargetId", 2);
            job.context.Put("TotalFileCount", 5UL);
            job.context.Put("FirstTime", false);
            job.context.Put("targetlist", new List<string> { @"c:\data" });

            // Each test works in its own temporary directory, deleted in finally even when an
            // assertion fails.
            string dir = TestPaths.TempDir();
            try
            {
                job.Save(Path.Combine(dir, "job_progress.xml"));
                JobQueueItem loaded = JobQueueItem.Load(Path.Combine(dir, "job_progress.xml"));

                Assert.Equal(7, loaded.id);
                Assert.Equal(3, loaded.familyId);
                Assert.Equal("3_7", loaded.GetJobFolderName());
                Assert.Equal(new[] { "リスト", "リンク" }, loaded.GetCommands().ConvertAll(c => c.name));
                Assert.Equal(CommandStatus.Done, loaded.GetCommands()[0].status);
                Assert.Equal("pc01", ((HostInfo)loaded.context.Get2("host")).pc);
                Assert.Equal(@"c:\a.txt", ((List<FileInfo>)loaded.context.Get2("Result"))[0].path);
                Assert.Equal(2, (int)loaded.context.Get2("TargetId"));
                Assert.Equal(5UL, (ulong)loaded.context.Get2("TotalFileCount"));
                Assert.False((bool)loaded.context.Get2("FirstTime"));
                Assert.Equal(@"c:\data", ((List<string>)loaded.context.Get2("targetlist"))[0]);
                // CountUp is not set anywhere in this test, yet it is expected to be true after
                // loading.
                Assert.True(loaded.CountUp);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ResumeOfAMissingOrBrokenFileIsNull()
        {
            string dir = TestPaths.TempDir();
            try
            {
                // Both a file that does not exist and one cut off mid-tag come back as null
                // instead of an exception, so a caller can treat either as no saved progress.
                Assert.Null(Serializer<JobQueueItem>.Resume(Path.Combine(dir, "none.xml")));
                File.WriteAllText(Path.Combine(dir, "broken.xml"), "<JobQueueItem");
                Assert.Null(Serializer<JobQueueItem>.Resume(Path.Combine(dir, "broken.xml")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Builds an ExceptionCatch the way a template would: one HIBERNATE entry with the wake-up
        /// interval as hh:mm:ss, and one ROLLBACK entry per name. Create turns this into the
        /// runtime form, where "00:01:00" becomes a timeSpan of 60000 milliseconds, as asserted
        /// below.
        /// </summary>
        static ExceptionCatch Catch(string wakeup, params string[] rollback)
        {
            UNITTEMPLATEEXCEPTIONCATCH c = new UNITTEMPLATEEXCEPTIONCATCH();
            c.HIBERNATE = new[] { new UNITTEMPLATEEXCEPTIONCATCHHIBERNATE { wakeup = wakeup } };
            c.ROLEBACK = Array.ConvertAll(rollback, n => new ROLLBACK { name = n });
            return c.Create();
        }

        [Fact]
        public void CatchIsChosenByExceptionClassThenDefault()
        {
            JobQueueItem job = new JobQueueItem(1);
            // With no catches registered, GetCatch gives null rather than any built-in default.
            Assert.Null(job.GetCatch(new NoLicenseException("x")));

            // Keys are either "default" or an exception type's FullName.
            job.catches.Add("default", Catch("00:10:00"));
            job.catches.Add(typeof(NoLicenseException).FullName, Catch("00:01:00", "copy"));

            ExceptionCatch byClass = job.GetCatch(new NoLicenseException("x"));
            Assert.Equal(60000, byClass.timeSpan);
            Assert.Equal(new[] { "copy" }, byClass.rollbackName);
            // JobCommandException and CanNotResumeException have no entry of their own, so both
            // fall back to "default": "00:10:00" gives 600000 ms.
            Assert.Equal(600000, job.GetCatch(new JobCommandException(510, "x", null)).timeSpan);
            Assert.Equal(600000, job.GetCatch(new CanNotResumeException()).timeSpan);
        }
    }

    /// <summary>
    /// Queue admission rules. These tests use the real wait-file and active-job locations under the
    /// program folder, so each deletes what it created in finally.
    /// </summary>
    public class JobSpoolerTests
    {
        /// <summary>
        /// Builds a job with the given id, family and target. The template id is the same for every
        /// job, so the hibernate lookup, keyed on target, template and family, differs only by
        /// target and family.
        /// </summary>
        static JobQueueItem Job(int id, int family, int target)
        {
            JobQueueItem job = new JobQueueItem(id);
            job.familyId = family;
            job.targetid = target;
            job.templateid = 900;
            return job;
        }

        [Fact]
        public void LimitedAppendWaitsWhileTheQueueIsFullAndWaitFilesFollowTheJob()
        {
            // With a limit of 1, b is refused while a is waiting. It is accepted once JobActive
            // has been called for a, after which spool holds both, so the limit counts jobs not
            // yet active.
            JobSpooler spooler = new JobSpooler(1);
            List<string> notAdded = new List<string>();
            List<JobSpoolerAddedEventArgs> added = new List<JobSpoolerAddedEventArgs>();
            spooler.NotAdd += (s, e) => notAdded.Add(e.Message);
            spooler.Added += (s, e) => added.Add(e);

            JobQueueItem a = Job(9001, 9001, 1), b = Job(9002, 9001, 1);
            try
            {
                Assert.True(spooler.AppendJobLimited(a));
                // A queued job gets a wait file at waitFileName that holds the job itself and can
                // be read with JobQueueItem.Load.
                Assert.True(File.Exists(a.waitFileName));
                Assert.Equal(a.id, JobQueueItem.Load(a.waitFileName).id);
                Assert.False(spooler.AppendJobLimited(b));
                // A refused limited append does not block. It returns false and raises NotAdd
                // exactly once.
                Assert.Single(notAdded);

                spooler.JobActive(a);
                Assert.True(spooler.AppendJobLimited(b));
                Assert.Equal(new[] { a, b }, spooler.spool);
                // Every Added event raised for these jobs carries CountUp true.
                Assert.True(added.TrueForAll(e => e.CountUp));

                // Removing the wait file and ending the job are separate steps. DeleteWaitJobFile
                // removes the file, and EndJob takes a out of spool.
                spooler.DeleteWaitJobFile(a.waitFileName);
                Assert.False(File.Exists(a.waitFileName));
                spooler.EndJob(a);
                Assert.Equal(new[] { b }, spooler.spool);

                // DeleteJob removes the job's folder under the active-job directory, subfolders
                // included, and also its wait file.
                string left = Path.Combine(StaticStrings.ExecPath, StaticStrings.ActiveJob, b.GetJobFolderName());
                Directory.CreateDirectory(Path.Combine(left, "1ext"));
                spooler.DeleteJob(b);
                Assert.False(Directory.Exists(left));
                Assert.False(File.Exists(b.waitFileName));
            }
            finally
            {
                // These files may already be gone when finally runs, so DeleteWaitJobFile must not
                // throw for a missing file, or a passing test would fail here.
                spooler.DeleteWaitJobFile(a.waitFileName);
                spooler.DeleteWaitJobFile(b.waitFileName);
            }
        }

        [Fact]
        public void NewJobWaitsBehindAnotherFamilysRetryOfTheSameTarget()
        {
            // A limit of 5 keeps the queue size out of the way, so only the hibernate rule can
            // refuse a job.
            JobSpooler spooler = new JobSpooler(5);
            int notAdded = 0;
            spooler.NotAdd += (s, e) => notAdded++;
            JobQueueItem retry = Job(9101, 9101, 2), fresh = Job(9102, 9102, 2), child = Job(9104, 9103, 2);
            // Registering a hibernated job for target 2 under family 9101 makes that target busy
            // for other families.
            HibernateJob.Add(retry.targetid, retry.templateid, retry.familyId);
            try
            {
                // fresh has another family but the same target and template, so it is refused
                // while the retry is registered.
                spooler.AppendJob(fresh);
                Assert.Equal(1, notAdded);
                // a family already running goes on adding its jobs
                spooler.AppendJob(child);
                Assert.Equal(new[] { child }, spooler.spool);
                // Ending child leaves spool empty, so the final length of 2 counts only retry and
                // fresh.
                spooler.EndJob(child);

                retry.hibernate = true;
                // Once the retry itself is queued, fresh is admitted too: NotAdd stays at 1 and
                // spool holds both.
                spooler.AppendJob(retry);
                fresh.hibernate = false;
                spooler.AppendJob(fresh);
                Assert.Equal(1, notAdded);
                Assert.Equal(2, spooler.spool.Length);
            }
            finally
            {
                spooler.DeleteWaitJobFile(retry.waitFileName);
                spooler.DeleteWaitJobFile(fresh.waitFileName);
                spooler.DeleteWaitJobFile(child.waitFileName);
            }
        }
    }

    public class JobOperatorTests
    {
        [Fact]
        public void RefusedJobIsSavedInHibForItsRetryWhenHibIsMissing()
        {
            TestPaths.InstallMessages();
            string hib = Path.Combine(StaticStrings.ExecPath, StaticStrings.folder_hib);
            // The hib folder is removed first so the test shows that Do creates it when it is
            // missing.
            if (Directory.Exists(hib))
                Directory.Delete(hib, true);
            string repository = TestPaths.TempDir();
            JobQueueItem job = new JobQueueItem(9201);
            job.familyId = 9201;
            job.targetid = 3;
            job.templateid = 901;
            job.context.Put("Repository", repository);
            job.context.Put("host", new HostInfo(3, "pc01", "admin", ""));
            job.context.Put("NowDate", "2026年12月10日");
            // This command has what it needs in the context, and with no licence file it throws
            // NoLicenseException (see PluginTests), which makes the job refuse.
            job.AddCommand(new CommandQueueItem("prev", "belnoria.LV.Commands.GetPrevDirectoryCommand", "prev"));
            // The only catch is a default one with a one-minute wake-up, so the refusal is handled
            // by hibernating.
            UNITTEMPLATEEXCEPTIONCATCH retry = new UNITTEMPLATEEXCEPTIONCATCH();
            retry.HIBERNATE = new[] { new UNITTEMPLATEEXCEPTIONCATCHHIBERNATE { wakeup = "00:01:00" } };
            job.catches.Add("default", retry.Create());

            JobOperator op = new JobOperator(1, AppDomain.CurrentDomain.BaseDirectory, new JobSpooler(5));
            bool hibernated = false;
            op.Hibernated += (s, e) => hibernated = true;
            try
            {
                // Do runs the command. The refusal raises Hibernated and writes a record in hib
                // named from the family and job ids, whose jobxml points at a saved copy of the
                // job.
                op.Do(job);
                Assert.True(hibernated);
                HibernateJob saved = HibernateJob.Load(Path.Combine(hib, "9201_9201hid.xml"));
                Assert.Equal(9201, JobQueueItem.Load(saved.jobxml).id);
                // The registration belongs to the job's own family: the same target and template
                // under family 9202 is not found.
                Assert.False(HibernateJob.exist(3, 901, 9202));
            }
            finally
            {
                // Remove takes the template id first, then the target, unlike Add and exist.
                HibernateJob.Remove(901, 3, 9201);
                if (Directory.Exists(hib))
                    Directory.Delete(hib, true);
                Directory.Delete(repository, true);
            }
        }
    }

    public class MediatorTests
    {
        [Fact]
        public void FamilyEndsWhenItsLastJobIsDoneOrAbortedSeenByEveryInstance()
        {
            Mediator counting = new Mediator(), ending = new Mediator();
            // AddJob with one argument counts one new job, and with a count it adds that many, so
            // family 8001 has 3.
            counting.AddJob(8001);
            counting.AddJob(8001, 2);

            // EndJob and AbortJob return true only when Done plus Abort reaches New. After one end
            // and one abort that is 2 of 3, so both return false. The end below makes 3 of 3 and
            // returns true.
            Assert.False(ending.EndJob(8001));
            Assert.False(ending.AbortJob(8001));
            JobCounter jc = new JobCounter();
            // GetJobCount fills a caller-supplied JobCounter through ref. Calls made on the other
            // instance show here, so the counts are shared between instances.
            counting.GetJobCount(8001, ref jc);
            Assert.Equal(3, jc.New);
            Assert.Equal(1, jc.Done);
            Assert.Equal(1, jc.Abort);

            Assert.True(ending.EndJob(8001));
            List<int> parents;
            // An ended family stays in the parent list until Remove. Removing it through one
            // instance drops it for the other too.
            counting.GetJobParents(out parents);
            Assert.Contains(8001, parents);
            counting.Remove(8001);
            ending.GetJobParents(out parents);
            Assert.DoesNotContain(8001, parents);

            // a family that was never counted ends with its job
            Assert.True(ending.AbortJob(8002));
            // Remove also clears a family that was ended but never added.
            ending.Remove(8002);
        }
    }

    public class LogControlTests
    {
        [Fact]
        public void JudgeFollowsTheOutputRulesOfTheLevel()
        {
            // The rules are written next to the program under the name Initialize reads. Once the
            // file is deleted in finally, Initialize fails.
            string file = Path.Combine(StaticStrings.ExecPath, "LogSettings.xml");
            // Each LOGLEVEL holds ordered OUTPUT blocks of type allow or deny. An empty CLASS name
            // or EVENT id matches any class or event, and level narrows the match.
            File.WriteAllText(file,
@"<LOGSETTINGS>
  <LOGLEVEL level='Default'>
    <OUTPUT type='deny' order='1'>
      <CLASS name='belnoria.LV.Commands.DummyCommand'><EVENT id='2110' level='Info'/></CLASS>
    </OUTPUT>
  </LOGLEVEL>
  <LOGLEVEL level='ErrorsOnly'>
    <OUTPUT type='allow' order='1'>
      <CLASS name=''><EVENT id='' level='Error'/></CLASS>
    </OUTPUT>
  </LOGLEVEL>
  <LOGLEVEL level='Quiet'>
    <OUTPUT type='deny' order='1'>
      <CLASS name='belnoria.LV.Commands.DummyCommand'><EVENT id='' level='Info'/></CLASS>
    </OUTPUT>
    <OUTPUT type='deny' order='2'>
      <CLASS name='IModule.JobOperator'><EVENT id='1001' level='Info'/></CLASS>
    </OUTPUT>
  </LOGLEVEL>
</LOGSETTINGS>");
            try
            {
                Assert.True(LogControl.Initialize("Default"));
                // Default denies only event 2110 at Info from this one class. Another id or
                // another class passes.
                Assert.False(LogControl.Judge("belnoria.LV.Commands.DummyCommand", 2110, EventLevel.Info));
                Assert.True(LogControl.Judge("belnoria.LV.Commands.DummyCommand", 2190, EventLevel.Info));
                Assert.True(LogControl.Judge("IModule.JobOperator", 2110, EventLevel.Info));

                Assert.True(LogControl.Initialize("ErrorsOnly"));
                Assert.True(LogControl.Judge("IModule.JobOperator", 1310, EventLevel.Error));
                // Under ErrorsOnly, an Info event that matches no allow block is refused.
                Assert.False(LogControl.Judge("IModule.JobOperator", 1001, EventLevel.Info));

                // every block is looked at in turn
                Assert.True(LogControl.Initialize("Quiet"));
                // JobOperator 1001 at Info is refused by the order-2 block, which matches its
                // class, id and level. An Error event matches neither deny block and passes.
                Assert.False(LogControl.Judge("IModule.JobOperator", 1001, EventLevel.Info));
                Assert.True(LogControl.Judge("IModule.JobOperator", 1310, EventLevel.Error));
            }
            finally
            {
                File.Delete(file);
                Assert.False(LogControl.Initialize("Default"));
            }
            // After the failed Initialize, this event passes although Quiet refused it, so the
            // rules loaded before are no longer applied.
            Assert.True(LogControl.Judge("IModule.JobOperator", 1001, EventLevel.Info));
        }
    }
}
