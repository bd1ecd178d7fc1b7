/*
 * Carries notifications from a running command to the job operator. Each subclass picks a level, a
 * command event and a state, and the base constructor adds those to the command-message component
 * base to get messageId. The progress subclass also sets eventID and one message text. Its
 * seven-argument form instead sets special, replaces messageId with the caller's id and fills all
 * five message fields.
 */
using System;

namespace IModule.JobCommandEvents
{
	/// <summary>
	/// コマンドからJobOperatorへの通知。messageIdはイベントログのID、
	/// eventIDはmessage.xmlでコマンドのクラスごとに引くメッセージのID。
	/// specialならMessage1～5をそのまま記録する。
	/// </summary>
	public class JobCommandEventArgs : EventArgs
	{
		public bool special;
		public EventLevel level;
		public uint messageId;
		public uint eventID;
		public string Message1;
		public string Message2;
		public string Message3;
		public string Message4;
		public string Message5;

		public JobCommandEventArgs(EventLevel level, CommandEvent commandEvent, EventState state)
		{
			this.level = level;
			// The id is a sum, so it depends on the numeric values of both CommandEvent and
			// EventState. Renumbering either enum changes every logged id.
			this.messageId = (uint)ComponentId.CommandMessage + (uint)commandEvent + (uint)state;
		}
	}

	public class JobCommandProgressEventArgs : JobCommandEventArgs
	{
		public JobCommandProgressEventArgs(uint id) : this(id, EventLevel.Info) { }

		public JobCommandProgressEventArgs(uint id, EventLevel level) : this(id, level, null) { }

		public JobCommandProgressEventArgs(uint id, EventLevel level, string message)
			: base(level, CommandEvent.Proceed, EventState.Progress)
		{
			this.eventID = id;
			this.Message1 = message;
		}

		public JobCommandProgressEventArgs(EventLevel level, uint id, string message1, string message2,
			string message3, string message4, string message5)
			: base(level, CommandEvent.Proceed, EventState.Progress)
		{
			this.special = true;
			// This overwrites the summed id set by the base constructor. With special set, the
			// five messages are recorded as given rather than looked up by eventID.
			this.messageId = id;
			this.Message1 = message1;
			this.Message2 = message2;
			this.Message3 = message3;
			this.Message4 = message4;
			this.Message5 = message5;
		}
	}

	public class JobCommandInitializedEventArgs : JobCommandEventArgs
	{
		public JobCommandInitializedEventArgs() : base(EventLevel.Info, CommandEvent.InitialState, EventState.End) { }
	}

	public class JobCommandDoneEventArgs : JobCommandEventArgs
	{
		public JobCommandDoneEventArgs() : base(EventLevel.Info, CommandEvent.Proceed, EventState.End) { }
	}

	public class JobCommandResumedEventArgs : JobCommandEventArgs
	{
		public JobCommandResumedEventArgs() : base(EventLevel.Info, CommandEvent.Resume, EventState.End) { }
	}

	public class JobCommandSerializedEventArgs : JobCommandEventArgs
	{
		public JobCommandSerializedEventArgs() : base(EventLevel.Info, CommandEvent.Suspend, EventState.End) { }
	}
}
