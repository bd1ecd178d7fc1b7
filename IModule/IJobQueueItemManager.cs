namespace IModule
{
	/// <summary>
	/// Description of IJobQueueItemManager.
	/// </summary>
	public interface IJobQueueItemManager
	{
		/// <summary>
		/// initial is untyped, so implementations must cast it themselves.
		/// </summary>
		void Init(object initial);
		bool isOK(JobQueueItem item);
		void Start(JobQueueItem item);
		void End(JobQueueItem item);

	}
}
