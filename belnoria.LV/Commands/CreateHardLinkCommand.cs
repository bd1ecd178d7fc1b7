/*
 * Turns a queue of file paths into NTFS hard links from the previous date's repository folder into
 * the current date's folder for one host. InitialState loads the queue and both folder roots from
 * the job context, and Proceed works through it one file at a time, persisting State after each
 * file so Resume can continue where it stopped. Files whose link fails go to a retry list, and
 * files missing from the previous folder go to a separate set. On a first run, both lists are
 * reported and a follow-up copy job is scheduled. On a retry run, failed files are re-queued and
 * the command throws.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;
using IModule;
using IModule.JobCommandEvents;
using IModule.JobCommandExceptions;
using IModule.SerializableCollections;
using FileInfo = IModule.FileInfo;
namespace belnoria.LV.Commands
{
	public class CreateHardLinkCommand : DefaultJobCommand
	{
		/// <summary>
		/// Holds all progress as public fields so Serializer can write it to and read it back from
		/// the job directory.
		/// </summary>
		public class State
		{
			public int familyId;
			public string currentFile;
			/// <summary>
			/// Source paths still to be linked; the head item is removed only after it has been
			/// fully handled.
			/// </summary>
			public XmlQueue<string> hardlinkFile;
			public ulong hardlinkCount;
			/// <summary>
			/// Paths under the current-date root that were linked or already present.
			/// </summary>
			public List<string> Done;
			public HostInfo host;
			public string today;
			public string yesterday;
			public bool isRetry;
			public List<string> Retry;
			/// <summary>
			/// Paths with no file in the previous-date folder; the set drops duplicate paths.
			/// </summary>
			public HashSet<string> impFiles;
			/// <summary>
			/// Must run before the fields are used, because the collections are null on a new
			/// instance.
			/// </summary>
			public void Init()
			{
				hardlinkFile = new XmlQueue<string>();
				Done = new List<string>();
				host = new HostInfo();
				Retry = new List<string>();
				impFiles = new HashSet<string>();
			}
		}
		/// <summary>
		/// Win32 call that returns false when the link cannot be made; the first argument is the
		/// new link and the second is the existing file.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern bool CreateHardLink(string lpFileName, string lpExistingFileName, IntPtr lpSecurityAttributes);
		private State state;
		/// <summary>
		/// Relative to Jobdirectory; Suspend writes this file and Resume reads it.
		/// </summary>
		private string xmlfilename = "CreateHardLink.xml";
		public CreateHardLinkCommand()
		{

		}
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
			// NotTarget must be a List<FileInfo>; a missing value or another type makes the cast
			// or the loop throw.
			base.Context.Get("NotTarget", out obj);
			List<FileInfo> list = (List<FileInfo>)obj;
			foreach (FileInfo fileInfo in list)
			{
				this.state.hardlinkFile.Enqueue(fileInfo.path);
			}
			base.Context.Get("FamilyId", out obj);
			this.state.familyId = (int)obj;
			base.Context.Get("host", out obj);
			this.state.host = (HostInfo)obj;
			base.Context.Get("Repository", out obj);
			// For example, with Repository "R:\repo", pc "pc1" and NowDate "d2", today becomes
			// "R:\repo\pc1\d2".
			string path = Path.Combine((string)obj, this.state.host.pc);
			base.Context.Get("NowDate", out obj);
			this.state.today = Path.Combine(path, (string)obj);
			base.Context.Get("PrevDate", out obj);
			this.state.yesterday = Path.Combine(path, (string)obj);
			// IsRetry is the only optional key here and defaults to false; every other key is cast
			// directly.
			if (base.Context.Get("IsRetry", out obj))
			{
				this.state.isRetry = (bool)obj;
			}
			else
			{
				this.state.isRetry = false;
			}
			base.OnRaiseEvent(new JobCommandInitializedEventArgs());
		}
		public override string Name
		{
			get
			{
				return "CreateHardLinkCommand";
			}
		}
		public override void Proceed()
		{
			base.OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.Proceed, EventState.Start));
			base.Check();
			// Uses the first character of the current-date root as the drive letter, so that root
			// must begin with a drive letter.
			DriveInfo driveInfo = new DriveInfo(this.state.today.Substring(0, 1));
			if (driveInfo.DriveFormat != "NTFS")
			{
				// On a non-NTFS drive the command ends with code 510 and never raises the done
				// event or stores HardlinkFileCount.
				base.OnRaiseEvent(new JobCommandProgressEventArgs(510u, EventLevel.Info));
				return;
			}
			if (driveInfo.DriveType == DriveType.Network)
			{
				base.OnRaiseEvent(new JobCommandProgressEventArgs(520u, EventLevel.Info));
				return;
			}
			try
			{
				while (this.state.hardlinkFile.Count > 0)
				{
					string file = this.state.hardlinkFile.Peek();
					this.state.currentFile = file;
					// For example, the file "C:\data\a.txt" maps to "<today>\C\data\a.txt",
					// because the colon is dropped.
					string todayPath = string.Format("{0}\\{1}", this.state.today, file.Replace(":", ""));
					string yesterdayPath = string.Format("{0}\\{1}", this.state.yesterday, file.Replace(":", ""));
					string path = yesterdayPath;
					// The existence check adds "." to paths ending in an ideographic space, but
					// the link call still uses the unchanged path.
					if (yesterdayPath.EndsWith("　"))
					{
						path = yesterdayPath + ".";
					}
					if (File.Exists(path))
					{
						string upperPath;
						// When GetUpperPath succeeds, the target is rebuilt from its result by
						// swapping the previous-date root for the current one.
						if (Management.GetUpperPath(yesterdayPath, out upperPath))
						{
							todayPath = upperPath.Replace(this.state.yesterday, this.state.today);
						}
						path = todayPath;
						if (todayPath.EndsWith("　"))
						{
							path = todayPath + ".";
						}
						if (!File.Exists(path))
						{
							string directory = Path.GetDirectoryName(todayPath);
							if (!string.IsNullOrEmpty(directory))
							{
								if (!directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
								{
									directory += Path.DirectorySeparatorChar;
								}
							}
							if (!Directory.Exists(directory))
							{
								Directory.CreateDirectory(directory);
							}
							// The parent folder was created above, so a false result here is
							// recorded for retry rather than thrown.
							bool created = CreateHardLink(todayPath, yesterdayPath, IntPtr.Zero);
							if (created)
							{
								this.state.Done.Add(todayPath);
								this.state.hardlinkCount += 1uL;
							}
							else
							{
								this.state.Retry.Add(file);
							}
						}
						else
						{
							// A target that already exists counts as done without creating a link.
							this.state.Done.Add(todayPath);
							this.state.hardlinkCount += 1uL;
						}
					}
					else
					{
						this.state.impFiles.Add(file);
					}
					// Dequeuing and then suspending after each file means a resumed run starts at
					// the next unhandled path.
					this.state.hardlinkFile.Dequeue();
					this.Suspend();
				}
			}
			catch (Exception ex)
			{
				// Any failure inside the loop is rethrown with code 540, keeping the message and
				// stack trace.
				throw new JobCommandException(540u, ex.Message, ex.StackTrace);
			}
			if (this.state.Retry.Count > 0 || this.state.impFiles.Count > 0)
			{
				// On a first run, both lists are reported and rescheduled, and the method goes on
				// to finish normally.
				if (!this.state.isRetry)
				{
					StringBuilder stringBuilder = new StringBuilder();
					foreach (string retryFile in this.state.Retry)
					{
						stringBuilder.AppendLine(retryFile);
					}
					foreach (string impFile in this.state.impFiles)
					{
						stringBuilder.AppendLine(impFile);
					}
					base.OnRaiseEvent(new JobCommandProgressEventArgs(EventLevel.Info, 5010u, "", "", "", "", stringBuilder.ToString()));
					MyConsole.WriteLine("retryfile: {0}", this.state.Retry.Count);
					this.CopyRetry();
				}
				else
				{
					if (this.state.impFiles.Count > 0)
					{
						StringBuilder stringBuilder = new StringBuilder();
						foreach (string impFile in this.state.impFiles)
						{
							stringBuilder.AppendLine(impFile);
						}
						base.OnRaiseEvent(new JobCommandProgressEventArgs(EventLevel.Warning, 5011u, "", "", "", "", stringBuilder.ToString()));
					}
					if (this.state.Retry.Count > 0)
					{
						StringBuilder stringBuilder = new StringBuilder();
						foreach (string retryFile in this.state.Retry)
						{
							stringBuilder.AppendLine(retryFile);
							// Failed links are put back in the queue and saved before throwing
							// 580, so resuming tries them again.
							this.state.hardlinkFile.Enqueue(retryFile);
						}
						this.state.Retry.Clear();
						this.Suspend();
						throw new JobCommandException(580u, "", stringBuilder.ToString());
					}
				}
			}
			// Runs only when the command completes; this step is skipped after a 580 throw or an
			// early drive-check return.
			FileMediator.Instance.hardlink(this.state.familyId, this.state.hardlinkCount);
			base.Context.Put("HardlinkFileCount", this.state.hardlinkCount);
			base.OnRaiseEvent(new JobCommandDoneEventArgs());
		}
		private void CopyRetry()
		{
			// Builds a separate queued job with one backup "copy" command whose NotTarget holds
			// the retry paths and the missing paths.
			JobQueueItem jobQueueItem = ScheduleRegistrant.Create();
			jobQueueItem.name = "コピーリトライ";
			jobQueueItem._override = "yes";
			jobQueueItem.AddCommand(new CommandQueueItem("バックアップ", "belnoria.LV.Commands.BackupShareCommand", "copy"));
			jobQueueItem.context = new CommandContext();
			// Marks the new job's context as a retry, which InitialState reads into isRetry.
			jobQueueItem.context.Put("IsRetry", true);
			object value;
			List<FileInfo> list = new List<FileInfo>();
			foreach (string retryFile in this.state.Retry)
			{
				FileInfo item = new FileInfo
				{
					path = retryFile
				};
				list.Add(item);
			}
			foreach (string impFile in this.state.impFiles)
			{
				FileInfo item = new FileInfo
				{
					path = impFile
				};
				list.Add(item);
			}
			jobQueueItem.context.Put("NotTarget", list);
			base.Context.Get("host", out value);
			jobQueueItem.context.Put("host", value);
			base.Context.Get("Repository", out value);
			jobQueueItem.context.Put("Repository", value);
			base.Context.Get("NowDate", out value);
			jobQueueItem.context.Put("NowDate", value);
			base.Context.Get("TargetId", out value);
			jobQueueItem.context.Put("TargetId", value);
			// TargetId and TemplateId must be ints in this command's context, or these casts
			// throw.
			jobQueueItem.targetid = (int)value;
			base.Context.Get("TemplateId", out value);
			jobQueueItem.context.Put("TemplateId", value);
			jobQueueItem.templateid = (int)value;
			base.Context.Get("FamilyId", out value);
			jobQueueItem.context.Put("FamilyId", value);
			// PrevDate is not passed to the new job; only the keys copied above are passed.
			base.Operator.AppendJob(jobQueueItem);
		}
		public override void Resume()
		{
			base.OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.Resume, EventState.Start));
			// A null result means no saved state could be read, and the command cannot continue.
			state = Serializer<State>.Resume(Path.Combine(Jobdirectory, xmlfilename));
			if (state == null)
			{
				throw new CanNotResumeException();
			}
			base.OnRaiseEvent(new JobCommandResumedEventArgs());
		}
		/// <summary>
		/// Links that were already created are left in place.
		/// </summary>
		public override void Roleback()
		{
		}
	}
}
