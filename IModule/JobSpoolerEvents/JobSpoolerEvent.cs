/*
 * Event data for the job spooler: a job added, a job not added, and a log message. Each carries a
 * message and the queue item.
 */
using System;

namespace IModule.JobSpoolerEvents
{
	/// <summary>
	/// イベントデータクラス：ジョブの追加に成功した場合に発生する。
	/// </summary>
	public class JobSpoolerAddedEventArgs : EventArgs
	{
		public string Message;
		public JobQueueItem item;
		public bool IsHibernated = false;
		/// <summary>
		/// CountUp exists only on the added event and is false unless the raiser sets it.
		/// </summary>
		public bool CountUp = false;
	}
	/// <summary>
	/// イベントデータクラス：ジョブの追加に失敗した場合に発生する。
	/// </summary>
	public class JobSpoolerNotAddEventArgs : EventArgs
	{
		public string Message;
		public JobQueueItem item;
		public bool IsHibernated = false;
	}
	/// <summary>
	/// イベントデータクラス：ジョブスプーラのログ発生時に発生する。
	/// </summary>
	public class JobSpoolerMessageEventArgs : EventArgs
	{
		public string Message;
		public JobQueueItem item;
		public bool IsHibernated = false;
	}
}
