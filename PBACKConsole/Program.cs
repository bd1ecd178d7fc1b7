/*
 * Starts the server. It reads settings, restores jobs left in wait/ and active/, seeds family
 * counts and job ids, wires the spooler events to the family counter and the console, and starts
 * the HTTP admin and WCF endpoints. It then loops forever every three seconds, adding jobs from
 * due schedules and handing waiting or restoring jobs to the operators. LeftJobs runs first
 * because its highest job id is passed to the registrant's id initialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;
using IModule;

namespace belnoria.LV.PBACKConsole
{
	/// <summary>
	/// サーバの起動：colony.xmlの設定で各クラスを作り、スケジュールからジョブを作って
	/// 空いたオペレータに渡す。停止されるまで動く。
	/// </summary>
	public class Program
	{
		public static string WcfAddress = "http://localhost:8733/PBACK/WCF";

		static void Main(string[] args)
		{
			ServerSetting setting = new ServerSetting();
			setting.Init();
			LogControl.Initialize(setting.GetOutputLog());
			JobOperator.JobTTL = setting.GetJobTTL();
			BackupStatusOutput.SetRotate(setting.GetStatusRotate());
			Directory.CreateDirectory(Path.Combine(StaticStrings.ExecPath, StaticStrings.folder_hib));

			// 停止したときにwait/とactive/に残ったジョブ
			List<JobQueueItem> left = LeftJobs();
			int maxId = 0;
			// Stays 0 when no jobs are left.
			left.ForEach(job => maxId = Math.Max(maxId, job.id));

			Mediator family = new Mediator();
			ScheduleRegistrant registrant = new ScheduleRegistrant(StaticStrings.ExecPath);
			foreach (KeyValuePair<int, int> count in registrant.InitJobId(maxId))
				family.AddJob(count.Key, count.Value);

			JobSpooler spooler = new JobSpooler(setting.GetJobNumber());
			spooler.Added += (s, e) =>
			{
				if (e.CountUp)
					family.AddJob(e.item.familyId);
				MyConsole.WriteLine("spool: 追加 job[{0}][{1}] {2}", e.item.familyId, e.item.id, e.item.name);
			};
			spooler.NotAdd += (s, e) => MyConsole.WriteLine("spool: {0} job[{1}][{2}] {3}", e.Message, e.item.familyId, e.item.id, e.item.name);
			JobOperator2 operators = new JobOperator2(setting.GetOperatorNumber(), spooler);
			// These are appended after the Added handler is attached, so each left job with
			// CountUp set is counted in its family. Jobs read back from files always have CountUp
			// true, because that field is not serialized.
			left.ForEach(spooler.AppendJob);

			HTTP http = new HTTP();
			http.SetSpooler(spooler, family);
			http.Start(null);
			Console.WriteLine("admin: {0}admin/", http.Url);

			ServiceHost host = new ServiceHost(typeof(global::PBACKConsole.WCFHost), new Uri(WcfAddress));
			host.AddServiceEndpoint(typeof(global::PBACKConsole.IHost), new BasicHttpBinding(), "");
			host.Open();
			Console.WriteLine("WCF: {0}", WcfAddress);

			while (true)
			{
				foreach (JobQueueItem job in registrant.JobTimer())
					spooler.AppendJob(job);
				foreach (JobQueueItem job in spooler.spool)
				{
					// Restore marks jobs read back from active/, so interrupted jobs are handed to
					// the operators again.
					if (job.Status == JobStatus.Wait || job.Status == JobStatus.Restore)
						operators.Do(job);
				}
				Thread.Sleep(3000);
			}
		}

		/// <summary>待機ファイルのジョブと、実行中だったジョブ（Activeのコマンドは保存した状態から再開する）</summary>
		static List<JobQueueItem> LeftJobs()
		{
			List<JobQueueItem> jobs = new List<JobQueueItem>();
			string wait = Path.Combine(StaticStrings.ExecPath, StaticStrings.folder_wait);
			string active = Path.Combine(StaticStrings.ExecPath, StaticStrings.ActiveJob);
			JobQueueItem job;
			if (Directory.Exists(wait))
			{
				foreach (string file in Directory.GetFiles(wait, "*.xml"))
				{
					// hib/から起こしてまだ始まっていないジョブはactive/のほうを使う
					if (!Directory.Exists(Path.Combine(active, Path.GetFileNameWithoutExtension(file)))
						&& Serializer<JobQueueItem>.TryDeserialize(file, out job))
						jobs.Add(job);
				}
			}
			if (Directory.Exists(active))
			{
				foreach (string folder in Directory.GetDirectories(active))
				{
					string progress = Path.Combine(folder, StaticStrings.file_job_progress);
					// The progress file is used when present, otherwise the initial job file.
					// Setting hibernate makes AppendJob accept the job without the retry-wait
					// check.
					if (Serializer<JobQueueItem>.TryDeserialize(File.Exists(progress) ? progress : Path.Combine(folder, StaticStrings.file_job_initial), out job))
					{
						job.Status = JobStatus.Restore;
						job.hibernate = true;
						jobs.Add(job);
					}
				}
			}
			return jobs;
		}
	}
}
