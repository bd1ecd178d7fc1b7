using System.IO;
namespace IModule
{
	/// <summary>
	/// Description of JobQueueProxy.
	/// </summary>
	public interface JobSpoolerProxy
	{
		/// <summary>
		/// The job arrives as an XML stream, not a parsed object.
		/// </summary>
		void AppendJob(Stream jobxml);
	}
}
