/*
 * Splits the files in the context's Result into those still matching their copy in the previous
 * backup, Repository\pc\PrevDate, and the rest. The matches go to NotTarget and the rest replace
 * Result. InitialState captures the list and the previous-backup folder into State, which Suspend
 * and Resume carry through ExtractBackupTarget.xml in the job directory. Proceed makes the
 * comparison with Unchanged, which BackupShareCommand also uses against the new backup folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IModule;
using IModule.JobCommandEvents;
using IModule.JobCommandExceptions;
using FileInfo = IModule.FileInfo;
namespace belnoria.LV.Commands
{
	/// <summary>
	/// バックアップの子ジョブの"Result"のうち、前回のバックアップ(Repository\pc\PrevDate)から
	/// 変わっていないファイルを"NotTarget"（ハードリンクする）に、残りを"Result"（コピーする）に分ける。
	/// </summary>
	public class ExtractBackupTargetCommand : DefaultJobCommand
	{
		public class State
		{
			/// <summary>
			/// Root of the previous backup, e.g. /backup/pc01/&lt;PrevDate&gt;.
			/// </summary>
			public string yesterday;
			public List<FileInfo> files;
			public void Init()
			{
				files = new List<FileInfo>();
			}
		}
		private State state;
		private string xmlfilename = "ExtractBackupTarget.xml";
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
			base.Context.Get("Result", out obj);
			this.state.files.AddRange((List<FileInfo>)obj);
			base.Context.Get("host", out obj);
			HostInfo host = (HostInfo)obj;
			base.Context.Get("Repository", out obj);
			string path = Path.Combine((string)obj, host.pc);
			base.Context.Get("PrevDate", out obj);
			this.state.yesterday = Path.Combine(path, (string)obj);
			base.OnRaiseEvent(new JobCommandInitializedEventArgs());
		}
		public override string Name
		{
			get
			{
				return "ExtractBackupTargetCommand";
			}
		}
		public override void Proceed()
		{
			base.OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.Proceed, EventState.Start));
			base.Check();
			List<FileInfo> target = new List<FileInfo>();
			List<FileInfo> notTarget = new List<FileInfo>();
			try
			{
				foreach (FileInfo file in this.state.files)
				{
					// The previous copy is looked up at yesterday plus the source path without its
					// colon, e.g. C:\Users\a.txt maps to yesterday\C\Users\a.txt.
					if (Unchanged(new System.IO.FileInfo(Path.Combine(this.state.yesterday, file.path.Replace(":", ""))), file))
					{
						notTarget.Add(file);
					}
					else
					{
						target.Add(file);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure while checking becomes a single job error 510 carrying the message
				// and stack trace, and neither list is written to the context.
				throw new JobCommandException(510u, ex.Message, ex.StackTrace);
			}
			// Result is overwritten, so commands after this one see only the changed files under
			// that key.
			base.Context.Put("Result", target);
			base.Context.Put("NotTarget", notTarget);
			base.OnRaiseEvent(new JobCommandDoneEventArgs());
		}
		/// <summary>
		/// コピーが対象PCのファイルから変わっていなければtrue（コピーはコピー元の更新日時を持つ）
		/// </summary>
		internal static bool Unchanged(System.IO.FileInfo copy, FileInfo file)
		{
			// Unchanged only if the copy exists, has exactly the recorded size and was written no
			// earlier than the recorded modification time; e.g. sizes 100 and 100 with modified
			// 10:00 and a copy time of 10:00 match, but a copy time of 9:59 or a copy size of 99
			// does not.
			return copy.Exists && copy.Length == file.filesize && file.modified <= copy.LastWriteTime;
		}
		public override void Resume()
		{
			base.OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.Resume, EventState.Start));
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
