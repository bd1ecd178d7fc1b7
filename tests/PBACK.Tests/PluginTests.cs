/*
 * Loads the command library from the test output folder and checks what its factory builders make:
 * commands by class name, contexts, and the licence refusal of three commands. It also covers the
 * event log attachment's clear-and-rewrite path and how the previous backup folder is chosen and
 * old folders pruned. The Management tests cover WQL escaping and paths spelled as on disk. File
 * system tests each use a temporary directory removed in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using belnoria.LV.Commands;
using IModule;
using IModule.JobCommandExceptions;
using Xunit;

namespace PBACK.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Path of the command library next to the test assembly. Each factory builder loads its
        /// class from it by name.
        /// </summary>
        static readonly string Dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "belnoria.LV.dll");

        [Fact]
        public void CommandFactoryFromTheLibraryMakesACommandByItsClassName()
        {
            // The builder class is found by its full name inside the library. The factory it makes
            // gives null for an unknown command class name rather than throwing.
            JobCommandFactory factory = JobCommandFactoryBuilder
                .newJobCommandFactoryBuilder(Dll, "belnoria.LV.DefaultCommandFactoryBuilder").newJobCommandFactory();
            CommandContext context = new CommandContext();
            JobCommand command = factory.newJobCommand("belnoria.LV.Commands.GetPrevDirectoryCommand", "/tmp/job", context);

            // Name is the class name without the namespace. The job directory is passed through
            // unchanged, and the context is the very same object.
            Assert.Equal("GetPrevDirectoryCommand", command.Name);
            Assert.Equal("/tmp/job", command.Jobdirectory);
            Assert.Same(context, command.Context);
            Assert.Null(factory.newJobCommand("belnoria.LV.Commands.NoSuchCommand", "/tmp/job", context));
        }

        [Fact]
        public void ContextFactoryFromTheLibraryMakesAContext()
        {
            CommandContextFactory factory = CommandContextFactoryBuilder
                .newCommandContextFactoryBuilder(Dll, "belnoria.LV.DefaultCommandContextFactoryBuilder").newCommandContextFactory();
            CommandContext context = factory.newCommandContext();
            // Get2 returns object, so the stored int comes back boxed and compares equal to 1.
            context.Put("a", 1);
            Assert.Equal(1, context.Get2("a"));
            // a value without a name is kept under "commandname", the latest one wins
            context.Put2("first");
            context.Put2("second");
            Assert.Equal("second", context.Get2("commandname"));
        }

        [Theory]
        [InlineData("belnoria.LV.Commands.GetPrevDirectoryCommand")]
        [InlineData("belnoria.LV.Commands.ExtractBackupTargetCommand")]
        [InlineData("belnoria.LV.Commands.BackupShareCommand")]
        public void CommandIsRefusedWithoutALicence(string className)
        {
            TestPaths.InstallMessages();
            string dir = TestPaths.TempDir();
            try
            {
                // the context of a backup job's fragment (ListFileCommand.Fragment)
                CommandContext context = new CommandContext();
                context.Put("Repository", dir);
                context.Put("host", new HostInfo(1, "pc01", "admin", ""));
                context.Put("NowDate", "2026年12月10日");
                context.Put("PrevDate", "2026年12月09日");
                context.Put("FamilyId", 1);
                context.Put("Result", new List<IModule.FileInfo> { new IModule.FileInfo { path = @"c:\a.txt" } });
                JobCommand command = JobCommandFactoryBuilder.newJobCommandFactoryBuilder(Dll, "belnoria.LV.DefaultCommandFactoryBuilder")
                    .newJobCommandFactory().newJobCommand(className, dir, context);
                // InitialState is called before Proceed, the same order the other command tests
                // use.
                command.InitialState();

                // Each command is refused before doing any work: Proceed throws
                // NoLicenseException, the Result list keeps its single entry, and no NotTarget key
                // is added.
                NoLicenseException e = Assert.Throws<NoLicenseException>(() => command.Proceed());
                // The message comes from the texts InstallMessages put in place, with surrounding
                // whitespace trimmed.
                Assert.Equal("ライセンスファイルがありません。", e.Message.Trim());
                Assert.Single((List<IModule.FileInfo>)context.Get2("Result"));
                Assert.False(context.Get("NotTarget", out _));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }

    public class EventLogNotifierTests
    {
        [Fact]
        public void EventsAreWrittenAgainAfterAFailedRead()
        {
            string dir = TestPaths.TempDir();
            try
            {
                Event e = new Event();
                e.System = new EventSystem { Provider = new EventSystemProvider { Name = "test" }, EventID = new EventSystemEventID(),
                    TimeCreated = new EventSystemTimeCreated() };
                e.EventData = new EventEventData { Data = new[] { "1" } };
                // The attachment writes its files into dir.
                EventLogNotifierCommand.Attachment a = new EventLogNotifierCommand.Attachment(dir, "t_");
                a.Add(e);
                // the reading failed: what was written goes, and the events are read again
                a.Clear();
                a.Add(e);
                // After Close there is exactly one existing file, so the write made before Clear
                // left nothing behind.
                a.Close();
                Assert.True(File.Exists(Assert.Single(a.GetFileList())));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }

    public class GetPrevDirectoryTests
    {
        /// <summary>
        /// Builds the context GetPrevDirectoryCommand reads: repository root, host, today's folder
        /// name and, optionally, TTL. A null ttl leaves the key out.
        /// </summary>
        static CommandContext Context(string repository, string ttl)
        {
            CommandContext context = new CommandContext();
            context.Put("Repository", repository);
            context.Put("host", new HostInfo(1, "pc01", "admin", ""));
            context.Put("NowDate", "2026年12月10日");
            if (ttl != null)
                context.Put("TTL", ttl);
            return context;
        }

        [Fact]
        public void PreviousFolderIsTheLatestBeforeTodayAndOldFoldersGo()
        {
            string repository = TestPaths.TempDir();
            try
            {
                string pc = Path.Combine(repository, "pc01");
                // Folder names follow the pattern of NowDate. The _NG folders are pruned like the
                // others, but neither is taken as the previous folder.
                foreach (string name in new[] { "2026年11月01日", "2026年12月01日", "2026年12月05日", "2026年12月10日",
                    "2026年11月05日_NG", "2026年12月08日_NG" })
                    Directory.CreateDirectory(Path.Combine(pc, name));

                // With TTL 30, folders 35 or more days before today are removed and the one nine
                // days back is kept, whether or not it has _NG.
                CommandContext context = Context(repository, "30");
                GetPrevDirectoryCommand command = new GetPrevDirectoryCommand(repository, context);
                command.InitialState();
                // The previous folder is the newest plain date folder older than today. Today's
                // own folder and the newer _NG folder are passed over, which gives the one five
                // days back, and FirstTime becomes false.
                command.SetPrevDirectory();

                Assert.Equal("2026年12月05日", context.Get2("PrevDate"));
                Assert.Equal(false, context.Get2("FirstTime"));
                Assert.False(Directory.Exists(Path.Combine(pc, "2026年11月01日")));
                Assert.False(Directory.Exists(Path.Combine(pc, "2026年11月05日_NG")));
                Assert.True(Directory.Exists(Path.Combine(pc, "2026年12月01日")));
                Assert.True(Directory.Exists(Path.Combine(pc, "2026年12月08日_NG")));
            }
            finally
            {
                Directory.Delete(repository, true);
            }
        }

        [Fact]
        public void FirstBackupHasNoPreviousFolder()
        {
            string repository = TestPaths.TempDir();
            try
            {
                // An empty repository with no TTL leaves nothing to prune and no earlier folder.
                CommandContext context = Context(repository, null);
                GetPrevDirectoryCommand command = new GetPrevDirectoryCommand(repository, context);
                command.InitialState();
                command.SetPrevDirectory();
                Assert.Equal(true, context.Get2("FirstTime"));
                // With no previous folder, PrevDate holds DateTime.MinValue formatted with
                // TimeFormat.
                Assert.Equal(DateTime.MinValue.ToString(StaticStrings.TimeFormat), context.Get2("PrevDate"));
            }
            finally
            {
                Directory.Delete(repository, true);
            }
        }
    }

    public class ManagementTests
    {
        [Fact]
        public void WqlEscapeDoublesBackslashesAndEscapesQuotes()
        {
            // Backslashes are doubled and a quote gets one backslash in front, which stays single.
            // For example, o'neil becomes o\'neil.
            Assert.Equal(@"\\Users\\o\'neil\\", Management.WQLEscape(@"\Users\o'neil\"));
        }

        [Fact]
        public void UpperPathIsThePathAsTheDiskSpellsIt()
        {
            string dir = TestPaths.TempDir();
            try
            {
                Directory.CreateDirectory(Path.Combine(dir, "Abc"));
                File.WriteAllText(Path.Combine(dir, "Abc", "Def.txt"), "x");
                string upper;
                // Each path part is matched ignoring case, and the result is spelled as on disk. A
                // part that does not exist makes the call return false.
                Assert.True(Management.GetUpperPath(Path.Combine(dir, "abc", "DEF.txt"), out upper));
                Assert.Equal(Path.Combine(dir, "Abc", "Def.txt"), upper);
                Assert.False(Management.GetUpperPath(Path.Combine(dir, "abc", "missing.txt"), out upper));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
