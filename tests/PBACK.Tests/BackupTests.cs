/*
 * Tests for FileMediator's per-family file counts, for BackupJobQueueItem's folder lookup, and for
 * the status history and current-status files written by BackupStatusOutput. Each test cleans up
 * what it creates: the family counter, the temporary repository and each host's history file. Each
 * host has its own id, so tests do not share history files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using belnoria.LV;
using IModule;
using Xunit;

namespace PBACK.Tests
{
    public class FileMediatorTests
    {
        [Fact]
        public void FamilyIsOkWhenEveryListedFileIsCopiedLinkedFoundOrFailedByKind()
        {
            // FileMediator is a single shared instance, so family 7001 is removed in finally to
            // keep other tests unaffected.
            FileMediator files = FileMediator.Instance;
            try
            {
                files.NewCounter(7001);
                files.list(7001, 10);
                // Backup counts add up across calls, 3 + 1 = 4.
                files.backup(7001, 3);
                files.backup(7001, 1);
                files.hardlink(7001, 3);
                files.exist(7001, 1);
                // 10 listed = 4 copied + 3 linked + 1 existing + 2 failed (one lock, one long
                // path).
                files.ExceptionsAdd(7001, new FileCounter { FileLock = 1, PathTooLong = 1 });

                FileCounter fc = new FileCounter();
                Assert.True(files.GetFileCount(7001, ref fc));
                Assert.Equal(4UL, fc.backup);
                Assert.Equal(2UL, fc.Unable);
                Assert.True(fc.connected);
                Assert.True(fc.IsOK());
                // Every file is accounted for, so the family is OK, but the failures still lower
                // the level to Warning.
                Assert.Equal(EventLevel.Warning, fc.GetEventLevel());
                Assert.Contains("・ロック:1", fc.UnableCount());
                Assert.Contains("・パスが260文字を超過:1", fc.UnableCount());

                // Taking back the lock leaves 9 of 10 files accounted for, so the family is no
                // longer OK and the level becomes Error.
                files.ExceptionsSub(7001, new FileCounter { FileLock = 1 });
                fc = new FileCounter();
                files.GetFileCount(7001, ref fc);
                Assert.False(fc.IsOK());
                Assert.Equal(EventLevel.Error, fc.GetEventLevel());
            }
            finally
            {
                files.Remove(7001);
            }
            FileCounter removed = new FileCounter();
            // After Remove, the family is unknown and GetFileCount returns false.
            Assert.False(files.GetFileCount(7001, ref removed));
        }
    }

    public class BackupJobQueueItemTests
    {
        [Fact]
        public void BackupFolderIsTheFamilysRepositoryHostAndDate()
        {
            string repository = TestPaths.TempDir();
            try
            {
                JobQueueItem job = new JobQueueItem(1);
                string folder;
                // With an empty context, the lookup fails before any path is built.
                Assert.False(BackupJobQueueItem.GetBackupFolder(job, out folder));

                job.context.Put("Repository", repository);
                job.context.Put("host", new HostInfo(1, "pc01", "admin", ""));
                job.context.Put("NowDate", "2026年12月10日");
                // All keys are present but the folder is not there yet, so the result is still
                // false.
                Assert.False(BackupJobQueueItem.GetBackupFolder(job, out folder));

                Directory.CreateDirectory(Path.Combine(repository, "pc01", "2026年12月10日"));
                Assert.True(BackupJobQueueItem.GetBackupFolder(job, out folder));
                Assert.Equal(Path.Combine(repository, "pc01", "2026年12月10日"), folder);
            }
            finally
            {
                Directory.Delete(repository, true);
            }
        }
    }

    public class BackupStatusOutputTests
    {
        static string HistoryFile(HostInfo host)
        {
            // Per-host history lives in log\<pc>_<id>.xml under the executable's folder.
            return Path.Combine(StaticStrings.ExecPath, "log", host.pc + "_" + host.id + ".xml");
        }

        /// <summary>
        /// Statuses in the order they are stored in the history file.
        /// </summary>
        static PBACKStatusEnum[] History(HostInfo host)
        {
            return Serializer<List<StatusHistory>>.Deserialize(HistoryFile(host))
                .Select(h => (PBACKStatusEnum)h.STATUS).ToArray();
        }

        static string Status(HostInfo host)
        {
            // Current status of this host, found by its id as a string in BackupStatus.xml.
            BACKUPSTATUS status = Serializer<BACKUPSTATUS>.Deserialize(Path.Combine(StaticStrings.ExecPath, "BackupStatus.xml"));
            return status.Items.Single(h => h.id == host.id.ToString()).STATUS;
        }

        /// <summary>
        /// Deletes the host's history file even when an assertion inside fails.
        /// </summary>
        static void Run(HostInfo host, Action statuses)
        {
            try
            {
                statuses();
            }
            finally
            {
                File.Delete(HistoryFile(host));
            }
        }

        [Fact]
        public void RepeatedStatusOnlyMovesItsTime()
        {
            HostInfo host = new HostInfo(6001, "pcA", "", "");
            Run(host, () =>
            {
                BackupStatusOutput.Active(host);
                BackupStatusOutput.Active(host);
                BackupStatusOutput.NormalEnd(host);
                // Two Actives in a row keep a single Active entry; NormalEnd adds a second entry.
                Assert.Equal(new[] { PBACKStatusEnum.Active, PBACKStatusEnum.NormalEnd }, History(host));
                Assert.Equal(((int)PBACKStatusEnum.NormalEnd).ToString(), Status(host));
            });
        }

        [Fact]
        public void StartAfterRetryKeepsTheRetryEntry()
        {
            HostInfo host = new HostInfo(6002, "pcB", "", "");
            Run(host, () =>
            {
                BackupStatusOutput.Active(host);
                BackupStatusOutput.Retry(host);
                BackupStatusOutput.ReStart(host);
                // ReStart after Retry leaves Retry as the current status.
                Assert.Equal(((int)PBACKStatusEnum.Retry).ToString(), Status(host));
                BackupStatusOutput.Active(host);
                // The Active that follows replaces the current status but adds no history entry,
                // so the Retry entry stays last.
                Assert.Equal(new[] { PBACKStatusEnum.Active, PBACKStatusEnum.Retry }, History(host));
                Assert.Equal(((int)PBACKStatusEnum.Active).ToString(), Status(host));

                BackupStatusOutput.Abend(host);
                BackupStatusOutput.ReStart(host);
                // After an Abend, ReStart then appends a new Active entry.
                Assert.Equal(new[] { PBACKStatusEnum.Active, PBACKStatusEnum.Retry, PBACKStatusEnum.Abend, PBACKStatusEnum.Active },
                    History(host));
            });
        }

        [Fact]
        public void HostThatStaysUnreachableKeepsOneNotConnect()
        {
            HostInfo host = new HostInfo(6003, "pcC", "", "");
            Run(host, () =>
            {
                BackupStatusOutput.NotConnect(host);
                BackupStatusOutput.Active(host);
                BackupStatusOutput.NotConnect(host);
                // Active between two NotConnects leaves the single NotConnect entry unchanged,
                // however often it repeats.
                Assert.Equal(new[] { PBACKStatusEnum.NotConnect }, History(host));
                BackupStatusOutput.Active(host);
                BackupStatusOutput.NotConnect(host);
                Assert.Equal(new[] { PBACKStatusEnum.NotConnect }, History(host));
            });
        }

        [Fact]
        public void EntriesOlderThanTheRotationGo()
        {
            HostInfo host = new HostInfo(6004, "pcD", "", "");
            Directory.CreateDirectory(Path.GetDirectoryName(HistoryFile(host)));
            Serializer<List<StatusHistory>>.Serialize(new List<StatusHistory>
            {
                new StatusHistory { STATUS = (int)PBACKStatusEnum.NormalEnd, TIME = DateTime.Now.AddDays(-10) },
                new StatusHistory { STATUS = (int)PBACKStatusEnum.Abend, TIME = DateTime.Now.AddDays(-2) },
            }, HistoryFile(host));
            Run(host, () =>
            {
                // With a 7-day rotation, the 10-day-old entry is dropped and the 2-day-old one
                // kept; the rotation is static, so it is set back to 14 days in finally.
                BackupStatusOutput.SetRotate(TimeSpan.FromDays(7));
                try
                {
                    BackupStatusOutput.Active(host);
                }
                finally
                {
                    BackupStatusOutput.SetRotate(TimeSpan.FromDays(14));
                }
                Assert.Equal(new[] { PBACKStatusEnum.Abend, PBACKStatusEnum.Active }, History(host));
            });
        }
    }
}
