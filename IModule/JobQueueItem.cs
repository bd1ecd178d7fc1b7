/*
 * Holds a queued job as an XML-serializable record: its ids, its ordered commands, the shared
 * command context and its exception handlers keyed by exception type name. The job is saved and
 * loaded through Serializer, so fields marked XmlIgnore, such as the running command instance, are
 * not kept in the file. ExceptionCatch lists the rollbacks, a wait in milliseconds and the handler
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using IModule.JobCommandExceptions;
using IModule.SerializableCollections;

namespace IModule
{
	/// <summary>
	/// スプーラに積まれ、JobOperatorが実行するジョブ。コマンドを順に持つ。
	/// </summary>
	public class JobQueueItem
	{
		[XmlAttribute]
		public int id;
		public int familyId;
		public int templateid;
		public int targetid;
		public string name;
		public string _override;
		public bool hibernate;
		public DateTime createTime = DateTime.Now;
		public JobStatus Status;
		public CommandContext context = new CommandContext();
		public XmlDictionary<string, ExceptionCatch> catches = new XmlDictionary<string, ExceptionCatch>();
		public List<CommandQueueItem> commands = new List<CommandQueueItem>();
		[XmlIgnore]
		public CommandQueueItem currentCommand;
		public ExceptionType lastError;
		public string waitFileName;
		/// <summary>ファミリのジョブ数に数えるか。hib/から起こしたジョブは数え済み</summary>
		[XmlIgnore]
		public bool CountUp = true;

		public JobQueueItem() { }

		public JobQueueItem(int id)
		{
			this.id = id;
		}

		public void AddCommand(CommandQueueItem command)
		{
			commands.Add(command);
		}

		public List<CommandQueueItem> GetCommands()
		{
			return commands;
		}

		/// <summary>名前のコマンドのインスタンス（ロールバック用）</summary>
		public JobCommand GetCommand(string name)
		{
			CommandQueueItem c = commands.Find(x => x.name == name);
			// Returns null both when no command has the name and when its instance is unset. With
			// duplicate names, the first match wins.
			return c == null ? null : c.command;
		}

		/// <summary>例外のクラスのCATCH、なければDEFAULT、どちらもなければnull</summary>
		public ExceptionCatch GetCatch(JobCommandException e)
		{
			ExceptionCatch ex;
			// The key is the exception's full type name, so a subclass such as NoLicenseException
			// matches only its own entry, not its base class's. Any other case falls back to the
			// "default" entry.
			if (catches.TryGetValue(e.GetType().FullName, out ex))
				return ex;
			return GetCatchDefault();
		}

		public ExceptionCatch GetCatchDefault()
		{
			ExceptionCatch ex;
			catches.TryGetValue("default", out ex);
			return ex;
		}

		public string GetJobFolderName()
		{
			// Example: familyId 5 and id 12 give "5_12", which serves as the wait file name and as
			// the active/ folder name.
			return string.Format("{0}_{1}", familyId, id);
		}

		public void Save(string path)
		{
			Serializer<JobQueueItem>.Serialize(this, path);
		}

		public static JobQueueItem Load(string path)
		{
			return Serializer<JobQueueItem>.Deserialize(path);
		}
	}

	public class CommandQueueItem
	{
		public string name;
		public string className;
		public string directory;
		public CommandStatus status;
		[XmlIgnore]
		public JobCommand command;

		public CommandQueueItem() { }

		public CommandQueueItem(string name, string className, string directory)
		{
			this.name = name;
			this.className = className;
			this.directory = directory;
		}
	}

	/// <summary>
	/// テンプレートのEXCEPTION/CATCH：ロールバック、再試行までの時間(ms)、実行するコマンド。
	/// </summary>
	public class ExceptionCatch
	{
		public bool ignore;
		public List<string> rollbackName = new List<string>();
		public long timeSpan;
		public List<CommandQueueItem> commands = new List<CommandQueueItem>();
		public CommandContext context = new CommandContext();
	}
}
