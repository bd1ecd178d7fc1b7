/*
 * Copies a host's listed files from each drive's administrative share into Repository\pc\NowDate,
 * then reports the counts to FileMediator and puts BackupedFileCount into the context.
 * InitialState fills a queue from Result, or from NotTarget when IsRetry is true, and fixes the
 * destination root. Proceed drains that queue drive by drive, loading a share per drive and
 * unloading it in a finally. After each file it dequeues and serializes the whole State through
 * Suspend, so Resume continues from the first file not yet handled. Copy turns every per-file
 * failure into a counter instead of stopping the job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IModule;
using IModule.JobCommandEvents;
using IModule.JobCommandExceptions;
using IModule.SerializableCollections;
using FileInfo = IModule.FileInfo;
namespace belnoria.LV.Commands
{
	/// <summary>
	/// 対象PCの管理共有を通して"Result"のファイルをRepository\pc\NowDateへコピーし、FileMediatorに数える。
	/// IsRetryならCopyRetryが渡す"NotTarget"のファイルをコピーする。
	/// </summary>
	public class BackupShareCommand : DefaultJobCommand
	{
		/// <summary>
		/// Everything Proceed needs in order to continue after Resume; Suspend writes it as a whole
		/// to BackupShare.xml in the job directory.
		/// </summary>
		public class State
		{
			public int familyId;
			public HostInfo host;
			public string today;
			/// <summary>
			/// Pending files in queue order; the head is dequeued only after its copy attempt, so a
			/// file interrupted mid-copy is tried again after resume.
			/// </summary>
			public XmlQueue<FileInfo> files;
			public ulong backupCount;
			/// <summary>
			/// Files whose destination already matched by size and time and were left as they are.
			/// </summary>
			public ulong existCount;
			public FileCounter failed;
			public void Init()
			{
				files = new XmlQueue<FileInfo>();
				host = new HostInfo();
				failed = new FileCounter();
			}
		}
		private State state;
		private string xmlfilename = "BackupShare.xml";
		public override void Suspend()
		{
			base.OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.Suspend, EventState.Start));
			Serializer<State>.Suspend(state, Path.Combine(base.Jobdirectory, xmlfilename));
			base.OnRaiseEvent(new JobCommandSerializedEventArgs());
		}
		public override void Initialize(string jobdirectory, CommandContext context)
		{
			base.OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.Initialize, EventState.Start));
			base.Context = context;
			base.Jobdirectory = jobdirectory;
			base.OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.Initialize, EventState.End));
		}
		public override void InitialState()
		{
			base.OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.InitialState, EventState.Start));
			this.state = new State();
			this.state.Init();
			object obj;
			// IsRetry counts only when the key exists and holds true; in every other case the
			// Result list is used.
			bool isRetry = base.Context.Get("IsRetry", out obj) && (bool)obj;
			base.Context.Get(isRetry ? "NotTarget" : "Result", out obj);
			foreach (FileInfo fileInfo in (List<FileInfo>)obj)
			{
				this.state.files.Enqueue(fileInfo);
			}
			base.Context.Get("FamilyId", out obj);
			this.state.familyId = (int)obj;
			base.Context.Get("host", out obj);
			this.state.host = (HostInfo)obj;
			base.Context.Get("Repository", out obj);
			string path = Path.Combine((string)obj, this.state.host.pc);
			base.Context.Get("NowDate", out obj);
			// The destination root, e.g. repository /backup and pc pc01 give
			// /backup/pc01/<NowDate>.
			this.state.today = Path.Combine(path, (string)obj);
			base.OnRaiseEvent(new JobCommandInitializedEventArgs());
		}
		public override string Name
		{
			get
			{
				return "BackupShareCommand";
			}
		}
		public override void Proceed()
		{
			base.OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.Proceed, EventState.Start));
			base.Check();
			// Each outer pass serves the run of consecutive entries on the head's drive letter; if
			// that drive turns up again later in the queue, a later pass loads its share again.
			while (this.state.files.Count > 0)
			{
				// ドライブごとに管理共有 (C<hash>$) を作ってコピーする
				string drive = this.state.files.Peek().path.Substring(0, 1);
				string hash = ShareMediator.Instance.GetShareHash(this.state.host).ToString();
				// A non-zero result aborts the command with connect error 510 naming the PC and
				// drive, before the try, so UnLoad is not called for that drive.
				if (ShareMediator.Instance.Load(this.state.host, drive, hash) != 0u)
				{
					throw new JobCommandException(ExceptionType.Connect, 510u, this.state.host.pc, drive);
				}
				string share = drive + hash + "$";
				try
				{
					while (this.state.files.Count > 0 && this.state.files.Peek().path.StartsWith(drive))
					{
						FileInfo file = this.state.files.Peek();
						// C:\Users\a.txt is read from \\pc\C<hash>$\Users\a.txt, since
						// Substring(2) drops "C:", and written to today\C\Users\a.txt with the
						// colon removed.
						this.Copy(string.Format("\\\\{0}\\{1}{2}", this.state.host.pc, share, file.path.Substring(2)),
							Path.Combine(this.state.today, file.path.Replace(":", "")), file);
						this.state.files.Dequeue();
						// Persisting after every file means a restart skips the files already
						// done; failed files are only counted and are not retried.
						this.Suspend();
					}
				}
				finally
				{
					// Runs however the inner loop ends, including when Copy's callers throw, so
					// the share is removed for every drive that was loaded.
					ShareMediator.Instance.UnLoad(this.state.host, share);
				}
			}
			// Totals reach FileMediator only after the whole queue is drained; until then they
			// live only in the serialized state.
			FileMediator.Instance.backup(this.state.familyId, this.state.backupCount);
			FileMediator.Instance.exist(this.state.familyId, this.state.existCount);
			FileMediator.Instance.ExceptionsAdd(this.state.familyId, this.state.failed);
			base.Context.Put("BackupedFileCount", this.state.backupCount);
			base.OnRaiseEvent(new JobCommandDoneEventArgs());
		}
		/// <summary>
		/// Copies one file unless its destination already matches; every exception is caught and
		/// counted by kind, so one bad file cannot stop the queue.
		/// </summary>
		private void Copy(string source, string destination, FileInfo file)
		{
			try
			{
				System.IO.FileInfo copied = new System.IO.FileInfo(destination);
				// Uses the same test as the extraction step, so a file already copied in an
				// interrupted run counts as existing rather than being copied again.
				if (ExtractBackupTargetCommand.Unchanged(copied, file))
				{
					this.state.existCount += 1uL;
					return;
				}
				// 前回のバックアップへのハードリンクに書き込まないように消してからコピーする
				if (copied.Exists)
				{
					copied.Delete();
				}
				// Creates the mirrored folder tree on demand; File.Copy does not overwrite, which
				// the delete above allows for.
				Directory.CreateDirectory(Path.GetDirectoryName(destination));
				File.Copy(source, destination);
				this.state.backupCount += 1uL;
			}
			catch (FileNotFoundException)
			{
				this.state.failed.FileNotFound += 1uL;
			}
			catch (DirectoryNotFoundException)
			{
				this.state.failed.DirectoryNotFound += 1uL;
			}
			catch (DriveNotFoundException)
			{
				this.state.failed.DriveNotFound += 1uL;
			}
			catch (PathTooLongException)
			{
				this.state.failed.PathTooLong += 1uL;
			}
			catch (UnauthorizedAccessException)
			{
				this.state.failed.UnauthorizedAccess += 1uL;
			}
			catch (ArgumentException)
			{
				this.state.failed.Argument += 1uL;
			}
			catch (IOException ex) when ((ex.HResult & 0xFFFF) == 32 || (ex.HResult & 0xFFFF) == 33)
			{
				// ERROR_SHARING_VIOLATION, ERROR_LOCK_VIOLATION
				this.state.failed.FileLock += 1uL;
			}
			catch (Exception)
			{
				this.state.failed.Unknown += 1uL;
			}
		}
		public override void Resume()
		{
			base.OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.Resume, EventState.Start));
			// A null result from the serializer raises CanNotResumeException.
			state = Serializer<State>.Resume(Path.Combine(Jobdirectory, xmlfilename));
			if (state == null)
			{
				throw new CanNotResumeException();
			}
			base.OnRaiseEvent(new JobCommandResumedEventArgs());
		}
		public override void Roleback()
		{
		}
	}
}
