/*
 * Declares the events a job operator raises: start, done, hibernated, errored and aborted, each
 * with its own handler.
 */
using IModule.JobOperatorEvents;

namespace IModule
{
	/// <summary>
	/// Description of JobOperator.
	/// </summary>
	public interface IJobOperator {
		event JobStartEventHandler Start;
		event JobDoneEventHandler Done;
		event JobHibernatedEventHandler Hibernated;
		event JobErroredEventHandler Errored;
		event JobAbortedEventHandler Aborted;
	}
}
