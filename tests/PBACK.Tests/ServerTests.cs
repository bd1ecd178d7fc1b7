/*
 * Integration tests that start a Server over an XML colony definition, wait for regex-matched
 * lines in its output, and then check the HTTP admin page, a SOAP call, event log entries and the
 * job folders on disk. Each test disposes its server with using, and the order of WaitFor calls
 * follows the order in which the server is expected to print those lines.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using IModule;
using Xunit;

namespace PBACK.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// Every field is a wildcard, so each SCHEDULE below that embeds this block fires its
        /// template every minute.
        /// </summary>
        const string EveryMinute =
            "<TIME><YEAR>*</YEAR><MONTH>*</MONTH><DAYOFMONTH>*</DAYOFMONTH><DAYOFWEEK>*</DAYOFWEEK><HOUR>*</HOUR><MIN>*</MIN></TIME>";

        /// <summary>
        /// Template 1 hibernates for 00:01:00 on any exception, which the first test expects as a
        /// rescheduling. Template 2 targets host 1, and that test asserts its name never reaches
        /// the output. Template 3 runs the dummy command.
        /// </summary>
        const string ScheduledColony = @"<UNIT>
  <USER id='1' uid='Administrator' passwd='JHbufDLdoCEQKVFHFXiEmg==' />
  <HOST id='1'><NAME>localhost</NAME><ADMINISTRATOR node='USER' id='1' /></HOST>
  <TEMPLATE id='1' name='イベントログ通知'>
    <COMMAND name='eventlog' class='belnoria.LV.Commands.EventLogNotifierCommand' />
    <COMMAND name='settime' class='belnoria.LV.Commands.SetTimeCommand' />
    <EXCEPTION><DEFAULT><HIBERNATE wakeup='00:01:00' /></DEFAULT></EXCEPTION>
  </TEMPLATE>
  <TEMPLATE id='2' name='バックアップ'>
    <TARGET node='HOST' id='1' />
    <COMMAND name='list' class='belnoria.LV.Commands.ListFileCommand' />
  </TEMPLATE>
  <TEMPLATE id='3' name='ダミー'>
    <COMMAND name='dummy' class='belnoria.LV.Commands.DummyCommand' />
  </TEMPLATE>
  <SCHEDULE id='1'>" + EveryMinute + @"<REF node='TEMPLATE' id='1' /></SCHEDULE>
  <SCHEDULE id='2'>" + EveryMinute + @"<REF node='TEMPLATE' id='2' /></SCHEDULE>
  <SCHEDULE id='3'>" + EveryMinute + @"<REF node='TEMPLATE' id='3' /></SCHEDULE>
</UNIT>";

        /// <summary>
        /// The "time" group covers two whitespace-separated tokens (date and time) and is parsed
        /// with the current culture.
        /// </summary>
        static DateTime Time(Match line)
        {
            return DateTime.Parse(line.Groups["time"].Value, CultureInfo.CurrentCulture);
        }

        [Fact]
        public void ScheduledJobsRunAndTheLicenceCheckRefusesCommandsAndHosts()
        {
            using (Server server = new Server(ScheduledColony))
            {
                server.Start();
                // The admin page URL is taken from the first output line starting "admin: ".
                string admin = server.WaitFor(@"^admin: (\S+)").Groups[1].Value;

                // the dummy job runs, its family is on the admin page, then it ends aborted
                Match active = server.WaitFor(@"Active Job\[(\d+)\]\[(\d+)\] target:0 name:ダミー");
                // Group 1 is the family id; the abort line below expects it in both brackets.
                string fid = active.Groups[1].Value;
                string page = new WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString(admin);
                // Assert.Matches reads this as a regex, which works because fid holds only digits;
                // the row is the family id followed by cells 1, 0 and 0.
                Assert.Matches("<td width=\"2%\">" + fid + "</td><td width=\"2%\">1</td><td width=\"2%\">0</td><td width=\"2%\">0</td>", page);
                Assert.Contains("<td>ダミー</td><td>Active</td>", page);
                // Replacing "admin/" with "other" gives a URL outside the admin path, which must
                // answer 404.
                WebException other = Assert.Throws<WebException>(() => new WebClient().DownloadString(admin.Replace("admin/", "other")));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)other.Response).StatusCode);
                server.WaitFor(@"Abort job\[" + fid + @"\]\[" + fid + @"\]", 20);

                // the event-log job is refused by the licence check and waits in hib/ until its time
                Match rescheduled = server.WaitFor(@"^(?<time>\S+ \S+) 再スケジュール 00:01:00後に実行");
                // While hibernating, the job is kept as a file ending in hid.xml under hib.
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(server.Dir, "hib"), "*hid.xml"));
                Match woken = server.WaitFor(@"^(?<time>\S+ \S+) op\[\d\]:  Resumed eventlog", 100);
                DateTime due = Time(rescheduled).AddMinutes(1);
                // The lower bound drops the seconds, e.g. rescheduled 10:00:42 gives due 10:01:42
                // and bound 10:01:00; woken.Value is the failure message.
                Assert.True(Time(woken) >= due.AddSeconds(-due.Second), woken.Value);

                server.Stop();
                // The backup template targets host 1, so its job must never have run.
                Assert.DoesNotContain("バックアップ", server.Output);
                var events = server.Events();
                Assert.Contains(events, e => e.Contains("Source: belnoria.LV.Commands.DummyCommand") && e.Contains("テスト 例外が発生"));
                Assert.Contains(events, e => e.Contains("Source: IModule.JobOperator") && e.Contains("ジョブ「ダミー」のファミリ " + fid + " が終了しました。"));
                Assert.Contains(events, e => e.Contains("Source: belnoria.LV.Commands.EventLogNotifierCommand") && e.Contains("ライセンスファイルがありません。"));
                Assert.Contains(events, e => e.Contains("Source: IModule.JobOperator") && e.Contains("ジョブを再スケジュールしました。"));
                Assert.Contains(events, e => e.Contains("Source: belnoria.LV.WrappedHostManager") && e.Contains("ライセンスファイルがありません。"));
            }
        }

        [Fact]
        public void WcfSayPrintsTheClientsText()
        {
            // An empty UNIT schedules no jobs, so only the WCF line is needed.
            using (Server server = new Server("<UNIT />"))
            {
                server.Start();
                string address = server.WaitFor(@"^WCF: (\S+)").Groups[1].Value;
                WebClient client = new WebClient { Encoding = System.Text.Encoding.UTF8 };
                client.Headers.Add("Content-Type", "text/xml; charset=utf-8");
                // A quoted SOAPAction plus text/xml is the SOAP 1.1 form, naming Say on the IHost
                // contract in the tempuri.org namespace.
                client.Headers.Add("SOAPAction", "\"http://tempuri.org/IHost/Say\"");
                client.UploadString(address, "<s:Envelope xmlns:s='http://schemas.xmlsoap.org/soap/envelope/'><s:Body>"
                    + "<Say xmlns='http://tempuri.org/'><text>こんにちは</text></Say></s:Body></s:Envelope>");
                server.WaitFor("^client:こんにちは$", 20);
            }
        }

        /// <summary>
        /// Id and family id are equal, so the files are named id_id and the log shows [id][id].
        /// </summary>
        static JobQueueItem DummyJob(int id)
        {
            JobQueueItem job = new JobQueueItem(id);
            job.familyId = id;
            job.name = "ダミー";
            job.AddCommand(new CommandQueueItem("dummy", "belnoria.LV.Commands.DummyCommand", "dummy"));
            return job;
        }

        [Fact]
        public void JobsLeftInWaitAndActiveRunAfterARestart()
        {
            using (Server server = new Server("<UNIT />"))
            {
                Directory.CreateDirectory(Path.Combine(server.Dir, "wait"));
                // Job 77 is saved as pending in wait before the server starts.
                DummyJob(77).Save(Path.Combine(server.Dir, "wait", "77_77.xml"));

                // a job stopped while its command was running, with the command's saved state
                JobQueueItem running = DummyJob(78);
                running.Status = JobStatus.Active;
                running.GetCommands()[0].status = CommandStatus.Active;
                string folder = Path.Combine(server.Dir, "active", "78_78");
                Directory.CreateDirectory(Path.Combine(folder, "dummy"));
                running.Save(Path.Combine(folder, "job_progress.xml"));
                // The command's saved state sits in a folder named after the command, beside
                // job_progress.xml.
                File.WriteAllText(Path.Combine(folder, "dummy", "DummyCommand.xml"), "<State><test>10</test></State>");

                // an argument with a path does not move the folder of the program
                server.Start(Path.Combine(server.Dir, "colony.xml"));
                server.WaitFor(@"Active Job\[77\]\[77\]", 30);
                server.WaitFor(@"Active Job\[78\]\[78\]", 30);
                // Job 78's dummy command resumes from its saved state instead of starting over.
                server.WaitFor(@"Resumed dummy - dummyコマンド", 30);
                server.WaitFor(@"Abort job\[77\]\[77\]", 30);
                server.WaitFor(@"Abort job\[78\]\[78\]", 30);
                // Exactly one fresh start: job 77's command starts, while job 78's only resumes.
                Assert.Single(Regex.Matches(server.Output, "Startdummy"));
                // Both jobs ended, so wait and active must be left with no entries.
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(server.Dir, "wait")));
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(server.Dir, "active")));
            }
        }
    }
}
