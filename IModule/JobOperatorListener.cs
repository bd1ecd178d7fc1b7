/*
 * Callback interface for an operator job's end: done, hibernated with command directories and a
 * context stream, errored, or aborted.
 */
using System.Collections.Generic;
using System.IO;

namespace IModule
{
	/// <summary>
	/// Operator jobのロール終了通知を受け取るイベントインタフェース。
	/// </summary>
	public interface JobOperatorListener
	{
		void JobDone(int param0);
		void JobHibernate(int jobid, Dictionary<string, string> cmddir, Stream context);
		void JobErrored(int jobid);
		void JobAborted(int jobid);
	}
}
