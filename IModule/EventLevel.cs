using System;

namespace IModule
{
	/// <summary>
	/// Description of EventLevel.
	/// </summary>
	[Flags]
	public enum EventLevel : int
	{
		/// <summary>
		/// All is 0 and sets no bits: Error|Warning|Info is 7, not All.
		/// </summary>
		All = 0,
		Error = 1,
		Warning = 2,
		Info = 4,
	}
}
