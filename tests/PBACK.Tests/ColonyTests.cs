/*
 * Tests reading a colony XML: schedule times, hosts and their administrators, host and user group
 * nesting, server settings read again after a partial write, and a template turned into a job. The
 * sample has a nested UNIT whose hosts, groups and schedule are referenced from the outer one. It
 * also contains deliberate gaps: host 2 names an unknown user, and groups 12 and 22 are empty.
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
    public class ColonyTests
    {
        const string Colony = @"<?xml version='1.0' encoding='utf-8'?>
<UNIT>
  <USER id='u1' uid='admin' passwd='cGFzcw==' />
  <HOST id='1'><NAME>pc01</NAME><ADMINISTRATOR node='USER' id='u1' /></HOST>
  <HOST id='2'><NAME>pc02</NAME><ADMINISTRATOR node='USER' id='nobody' /></HOST>
  <HOSTGROUP id='10'><REF node='HOST' id='1' /><REF node='HOSTGROUP' id='11' /><REF node='HOSTGROUP' id='12' /></HOSTGROUP>
  <HOSTGROUP id='12' />
  <GROUP id='20'><NAME>all</NAME><REF node='USER' id='5' /><REF node='GROUP' id='21' /><REF node='GROUP' id='22' /></GROUP>
  <GROUP id='22'><NAME>empty</NAME></GROUP>
  <TEMPLATE id='100' name='バックアップ'>
    <TARGET node='HOST' id='1' />
    <TARGET node='HOSTGROUP' id='10' />
    <PARAMETER name='Repository'>/backup</PARAMETER>
    <COMMAND name='special' class='belnoria.LV.Commands.SpecialFolder'>
      <PARAMETER name='target'>C:\Users</PARAMETER>
    </COMMAND>
    <COMMAND name='prev' class='belnoria.LV.Commands.GetPrevDirectoryCommand' />
    <COMMAND name='list' class='belnoria.LV.Commands.ListFileCommand' />
    <EXCEPTION>
      <CATCH class='IModule.JobCommandExceptions.NoLicenseException'>
        <ROLEBACK name='list' />
      </CATCH>
      <DEFAULT><HIBERNATE wakeup='00:05:00' /></DEFAULT>
    </EXCEPTION>
  </TEMPLATE>
  <SCHEDULE id='s1'>
    <TIME><YEAR>*</YEAR><MONTH>*</MONTH><DAYOFMONTH>*</DAYOFMONTH><DAYOFWEEK>*</DAYOFWEEK><HOUR>9,21</HOUR><MIN>0,30</MIN></TIME>
    <TARGET node='HOST' id='1' />
    <TARGET node='HOSTGROUP' id='10' />
    <REF node='TEMPLATE' id='100' />
  </SCHEDULE>
  <UNIT>
    <HOST id='3'><NAME>pc03</NAME><ADMINISTRATOR node='USER' id='u3' /></HOST>
    <USER id='u3' uid='admin3' passwd='cGFzcw==' />
    <HOSTGROUP id='11'><REF node='HOST' id='3' /><REF node='HOST' id='1' /></HOSTGROUP>
    <GROUP id='21'><NAME>sub</NAME><REF node='USER' id='6' /></GROUP>
    <SCHEDULE id='s2'>
      <TIME><YEAR>*</YEAR><MONTH>*</MONTH><DAYOFMONTH>*</DAYOFMONTH><DAYOFWEEK>*</DAYOFWEEK><HOUR>12</HOUR><MIN>0</MIN></TIME>
      <REF node='TEMPLATE' id='100' />
    </SCHEDULE>
  </UNIT>
  <SERVER><OPERATOR>3</OPERATOR><JOBNUM>4</JOBNUM></SERVER>
</UNIT>";

        /// <summary>
        /// The file exists only while DeSerialize reads it; the temporary directory is removed
        /// before the returned UNIT is used.
        /// </summary>
        static UNIT Load()
        {
            string dir = TestPaths.TempDir();
            try
            {
                File.WriteAllText(Path.Combine(dir, "colony.xml"), Colony);
                return UNIT.DeSerialize(Path.Combine(dir, "colony.xml"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ScheduleReaderExpandsCommaListsAndKeepsTargetsOfNestedUnits()
        {
            ScheduleReader reader = new ScheduleReader(Load());
            // HOUR 9,21 and MIN 0,30 expand to 4 times a day: 9:00, 9:30, 21:00 and 21:30.
            Assert.Equal(4, reader.ScheduleTimesCreate(reader.scheduleList[0].TIME[0]).Count());

            // A window from 9:10 to 9:31 catches only s1 at 9:30, since s2 runs at 12:00.
            ScheduleItem[] due = reader.ExtractScedule(new DateTime(2026, 12, 10, 9, 10, 0), new DateTime(2026, 12, 10, 9, 31, 0));
            ScheduleItem item = Assert.Single(due);
            Assert.Equal("s1", item.scheduleid);
            Assert.Equal("100", item.templateid);
            Assert.Equal(new[] { "1" }, item.targethostId);
            Assert.Equal(new[] { "10" }, item.targetgroupId);
            Assert.Equal(new DateTime(2026, 12, 10, 9, 30, 0), item.time.generatedTime);

            // From 11:00 to 21:01, s2 is due at 12:00 and s1 at 21:00; s2 has no TARGET of its
            // own, so its host list is empty.
            due = reader.ExtractScedule(new DateTime(2026, 12, 10, 11, 0, 0), new DateTime(2026, 12, 10, 21, 1, 0));
            Assert.Equal(new[] { "s1", "s2" }, due.Select(d => d.scheduleid).OrderBy(s => s));
            Assert.Empty(due.Single(d => d.scheduleid == "s2").targethostId);
        }

        [Fact]
        public void HostsAreKnownWithTheirAdministratorOnly()
        {
            HostManager hosts = new HostManager(Load());
            HostInfo pc01 = hosts.newHostInfo(1);
            Assert.Equal("pc01", pc01.pc);
            Assert.Equal("admin", pc01.user);
            Assert.Equal("cGFzcw==", pc01.password);
            // Host 2's administrator is not a USER, so it gets no HostInfo and is left out of
            // HostIdList.
            Assert.Null(hosts.newHostInfo(2));
            Assert.Equal(new[] { 1, 3 }, hosts.HostIdList().OrderBy(i => i));

            // the host list that is printed keeps the administrator's password to itself
            UNIT colony = Load();
            // Both units' first USER gets an encrypted password, so whichever user a host resolves
            // to, the plain text must not show in the printed list.
            foreach (UNIT unit in new[] { colony, colony.UNIT1[0] })
                unit.USER[0].passwd = Crypt.encrypt("s3cret");
            string printed = new HostManager(colony).ToString();
            Assert.Contains("pc01, admin", printed);
            Assert.DoesNotContain("s3cret", printed);
        }

        [Fact]
        public void GroupsIncludeTheirNestedGroups()
        {
            UNIT colony = Load();
            // 12 and 22 are empty groups nested in 10 and 20
            Assert.Equal(new[] { 1, 3 }, new HostGroupManager(colony).GetGroupHost(10).OrderBy(i => i));
            // User 5 comes from group 20 and user 6 from group 21; neither id is a USER element in
            // the sample.
            Assert.Equal(new[] { 5, 6 }, new GroupManager(colony).GetGroupHost(20).OrderBy(i => i));
        }

        [Fact]
        public void ServerSettingsAreReadAgainAfterAFailedRead()
        {
            // ServerSetting reads colony.xml from the executable's folder, so the test writes
            // there and deletes the file afterwards.
            string file = Path.Combine(StaticStrings.ExecPath, "colony.xml");
            try
            {
                // read while it is being written
                DateTime written = new DateTime(2026, 12, 10, 9, 0, 0);
                File.WriteAllText(file, "<UNIT><SERVER><OPERATOR>3</OPERATOR><JOB");
                File.SetLastWriteTime(file, written);
                ServerSetting setting = new ServerSetting();
                // The truncated XML fails to parse, so Init returns false.
                Assert.False(setting.Init());

                // the rest is written within the same file time
                File.WriteAllText(file, "<UNIT><SERVER><OPERATOR>3</OPERATOR><JOBNUM>4</JOBNUM></SERVER></UNIT>");
                File.SetLastWriteTime(file, written);
                // The last-write time is unchanged, yet Init reads the file again because the
                // previous read failed.
                Assert.True(setting.Init());
                Assert.Equal(3, setting.GetOperatorNumber());
                Assert.Equal(4, setting.GetJobNumber());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TemplateBecomesAJobWithItsCommandsParametersAndCatches()
        {
            JobFactory factory = new JobFactory(Load());
            JobQueueItem job = factory.GetJob(100, new HostInfo(1, "pc01", "admin", ""), 42);

            Assert.Equal(42, job.familyId);
            Assert.Equal("バックアップ", job.name);
            // Commands keep their template order, and each keeps its class name.
            Assert.Equal(new[] { "special", "prev", "list" }, job.GetCommands().Select(c => c.name));
            Assert.Equal("belnoria.LV.Commands.GetPrevDirectoryCommand", job.GetCommands()[1].className);
            // A command's own PARAMETER lands in the same context as the template's parameters.
            Assert.Equal(@"C:\Users", job.context.Get2("target"));
            Assert.Equal("/backup", job.context.Get2("Repository"));
            Assert.Equal(1, job.context.Get2("TargetId"));
            Assert.Equal("pc01", ((HostInfo)job.context.Get2("host")).pc);
            Assert.Equal(new[] { "list" }, job.GetCatch(new IModule.JobCommandExceptions.NoLicenseException("x")).rollbackName);
            // The default HIBERNATE wakeup of 00:05:00 becomes 300000, five minutes in
            // milliseconds.
            Assert.Equal(300000, job.GetCatchDefault().timeSpan);

            string[] hostIds, groupIds;
            // Without a host, the template's own TARGET ids come back as strings along with its 3
            // commands.
            JobQueueItem template = factory.GetJob2(100, out hostIds, out groupIds);
            Assert.Equal(new[] { "1" }, hostIds);
            Assert.Equal(new[] { "10" }, groupIds);
            Assert.Equal(3, template.GetCommands().Count);
        }
    }
}
