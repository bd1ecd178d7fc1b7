/*
 * Event data classes for the job operator's lifecycle events. Each carries a message that its
 * constructors set, and all except the errored event can also carry the queue item concerned.
 * Fields are public and keep their defaults when the parameterless constructor is used.
 */
using System;

namespace IModule.JobOperatorEvents
{
	/// <summary>
	/// Description of JobStartEventArgs.
	/// </summary>
	public class JobStartEventArgs : EventArgs
	{
        /// <summary>
        /// param0 is set by no constructor here, so a raiser must assign it directly.
        /// </summary>
        public int param0;
        public string Message;
        public JobQueueItem Item;
		public JobStartEventArgs() {}
        public JobStartEventArgs(string msg)
        {
			this.Message = msg;
		}
        public JobStartEventArgs(string msg,JobQueueItem item)
        {
			this.Message = msg;
			this.Item = item;
		}
	}
	/// <summary>
	/// Description of JobDoneEventArgs.
	/// </summary>
	public class JobDoneEventArgs : EventArgs
	{
		public int param0;
        public string Message;
        public JobQueueItem Item;
		public JobDoneEventArgs() {}
		public JobDoneEventArgs(string msg) {
			this.Message = msg;
		}
        public JobDoneEventArgs(string msg,JobQueueItem item) {
			this.Message = msg;
			this.Item = item;
		}
	}
	/// <summary>
	/// Description of JobHibernatedEventArgs.
	/// </summary>
	public class JobHibernatedEventArgs : EventArgs
	{
        public JobQueueItem Item;
        /// <summary>
        /// jobid is left at zero by every constructor and must be assigned by the raiser.
        /// </summary>
        public int jobid;
        public string Message;
		public JobHibernatedEventArgs() {}
		public JobHibernatedEventArgs(string msg) {
			this.Message = msg;
		}
        public JobHibernatedEventArgs(string msg,JobQueueItem item) {
			this.Message = msg;
			this.Item = item;
		}
	}
	/// <summary>
	/// Description of JobErroredEventArgs.
	/// </summary>
	public class JobErroredEventArgs : EventArgs
	{
        /// <summary>
        /// No constructor or field takes a queue item, so this event identifies the job only by
        /// jobid.
        /// </summary>
        public int jobid;
        public string Message;
		public JobErroredEventArgs() {}
		public JobErroredEventArgs(string msg) {
			this.Message = msg;
		}
	}
	/// <summary>
	/// Description of JobAbortedEventArgs.
	/// </summary>
	public class JobAbortedEventArgs : EventArgs
	{
		/// <summary>
		/// As in the other classes, jobid is not set by any constructor.
		/// </summary>
		public int jobid;
        public string Message;
        public JobQueueItem Item;
		public JobAbortedEventArgs() {}
		public JobAbortedEventArgs(string msg) {
			this.Message = msg;
		}
		public JobAbortedEventArgs(string msg,JobQueueItem item) {
			this.Message = msg;
			this.Item = item;
		}
	}
}
