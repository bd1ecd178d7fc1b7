/*
 * Keeps the in-memory list of jobs that are waiting or running, mirrored by one XML file per job
 * under wait/. Additions, refusals and status changes are reported through events. AppendJob
 * writes the file before listing the job. JobActive marks a job running, EndJob drops it from the
 * list, and DeleteJob removes its active/ folder and wait file. Mediator counts, per family id,
 * the jobs added, finished and aborted, in a static table shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IModule.JobSpoolerEvents;

namespace IModule
{
	/// <summary>
	/// ジョブの待ち行列。待機中のジョブはwait/にファイルを持ち、
	/// JobOperatorが実行を始めるとそのファイルを消す。
	/// </summary>
	public class JobSpooler
	{
		public event JobSpoolerAddedEventHandler Added;
		public event JobSpoolerNotAddEventHandler NotAdd;
		public event JobSpoolerMessageEventHandler Message;

		readonly List<JobQueueItem> jobs = new List<JobQueueItem>();
		readonly int jobNumber;
		readonly string waitPath = Path.Combine(StaticStrings.ExecPath, StaticStrings.folder_wait);

		/// <param name="jobNumber">AppendJobLimitedで待機させるジョブの最大数</param>
		public JobSpooler(int jobNumber)
		{
			this.jobNumber = jobNumber;
		}

		/// <summary>スプーラにあるジョブ（実行中を含む）</summary>
		public JobQueueItem[] spool
		{
			// Returns a copy, so callers can loop over it while other threads add or remove jobs.
			get { lock (jobs) { return jobs.ToArray(); } }
		}

		public void AppendJob(JobQueueItem item)
		{
			if (item.hibernate)
			{
				// A resumed job clears its hibernation record and then goes on to be added.
				HibernateJob.Remove(item.templateid, item.targetid, item.familyId);
			}
			else if (item.id == item.familyId && !HibernateJob.exist(item.targetid, item.templateid, item.familyId))
			{
				// 別のファミリが再試行を待っている（すでに動いているファミリの子ジョブは受け付ける）
				OnNotAdd(new JobSpoolerNotAddEventArgs { Message = "再試行待ちのジョブがあります", item = item });
				return;
			}
			Directory.CreateDirectory(waitPath);
			// Example: family 5, job 12 gives wait/5_12.xml. The path is kept on the item so
			// DeleteWaitJobFile can remove it later.
			item.waitFileName = Path.Combine(waitPath, item.GetJobFolderName() + ".xml");
			item.Save(item.waitFileName);
			lock (jobs)
			{
				jobs.Add(item);
			}
			OnAdded(new JobSpoolerAddedEventArgs { item = item, IsHibernated = item.hibernate, CountUp = item.CountUp });
		}

		/// <summary>待機中のジョブがjobNumber個あれば追加せずにfalse</summary>
		public bool AppendJobLimited(JobQueueItem item)
		{
			lock (jobs)
			{
				// Only jobs in Wait status count, so running jobs do not use up the limit. Holding
				// the lock across AppendJob keeps the count and the add together; this works
				// because a lock can be re-entered by the same thread.
				if (jobs.FindAll(x => x.Status == JobStatus.Wait).Count >= jobNumber)
				{
					OnNotAdd(new JobSpoolerNotAddEventArgs { Message = "待機中のジョブが上限です", item = item });
					return false;
				}
				AppendJob(item);
				return true;
			}
		}

		public void DeleteWaitJobFile(string waitFileName)
		{
			if (!string.IsNullOrEmpty(waitFileName) && File.Exists(waitFileName))
			{
				File.Delete(waitFileName);
			}
		}

		public void JobActive(JobQueueItem item)
		{
			item.Status = JobStatus.Active;
			OnMessage(new JobSpoolerMessageEventArgs { Message = "実行開始", item = item });
		}

		/// <summary>ジョブをスプーラから出す</summary>
		public void EndJob(JobQueueItem item)
		{
			lock (jobs)
			{
				jobs.Remove(item);
			}
			OnMessage(new JobSpoolerMessageEventArgs { Message = "実行終了", item = item });
		}

		/// <summary>終わったジョブの残したファイル（active/のフォルダ、待機ファイル）を消す</summary>
		public void DeleteJob(JobQueueItem item)
		{
			string folder = Path.Combine(StaticStrings.ExecPath, StaticStrings.ActiveJob, item.GetJobFolderName());
			if (Directory.Exists(folder))
			{
				Directory.Delete(folder, true);
			}
			DeleteWaitJobFile(item.waitFileName);
		}

		protected virtual void OnAdded(JobSpoolerAddedEventArgs e)
		{
			if (Added != null)
				Added(this, e);
		}

		protected virtual void OnNotAdd(JobSpoolerNotAddEventArgs e)
		{
			if (NotAdd != null)
				NotAdd(this, e);
		}

		protected virtual void OnMessage(JobSpoolerMessageEventArgs e)
		{
			if (Message != null)
				Message(this, e);
		}
	}

	public class JobCounter
	{
		public int New;
		public int Done;
		public int Abort;
	}

	/// <summary>
	/// ジョブのファミリ（スケジュールで作られたジョブとその子ジョブ）ごとのジョブ数。
	/// すべてのインスタンスが同じファミリを見る。
	/// </summary>
	public class Mediator
	{
		static readonly Dictionary<int, JobCounter> families = new Dictionary<int, JobCounter>();

		/// <summary>ファミリにジョブが加わった</summary>
		public void AddJob(int familyId, int count = 1)
		{
			lock (families)
			{
				Counter(familyId).New += count;
			}
		}

		/// <summary>ジョブが正常終了した。ファミリのジョブが残っていなければtrue</summary>
		public bool EndJob(int familyId)
		{
			lock (families)
			{
				JobCounter c = Counter(familyId);
				c.Done++;
				// Example: New 3, Done 2, Abort 0; one more end makes 3 >= 3, so it returns true.
				// Using >= still reports the family finished if ends outnumber adds.
				return c.Done + c.Abort >= c.New;
			}
		}

		/// <summary>ジョブが中止された。ファミリのジョブが残っていなければtrue</summary>
		public bool AbortJob(int familyId)
		{
			lock (families)
			{
				JobCounter c = Counter(familyId);
				c.Abort++;
				return c.Done + c.Abort >= c.New;
			}
		}

		public void GetJobCount(int familyId, ref JobCounter counter)
		{
			lock (families)
			{
				JobCounter c = Counter(familyId);
				counter.New = c.New;
				counter.Done = c.Done;
				counter.Abort = c.Abort;
			}
		}

		public void GetJobParents(out List<int> familyIds)
		{
			lock (families)
			{
				// Copies the keys so the caller can iterate without holding the lock.
				familyIds = new List<int>(families.Keys);
			}
		}

		public void Remove(int familyId)
		{
			lock (families)
			{
				families.Remove(familyId);
			}
		}

		/// <summary>
		/// Creates an all-zero counter on first use, so even GetJobCount adds an entry for an
		/// unknown family. Callers hold the families lock.
		/// </summary>
		JobCounter Counter(int familyId)
		{
			JobCounter c;
			if (!families.TryGetValue(familyId, out c))
			{
				c = new JobCounter();
				families.Add(familyId, c);
			}
			return c;
		}
	}
}
