namespace IModule
{
	/// <summary>
	/// Description of ComponentId.
	/// </summary>
	public enum ComponentId : int
	{
		/// <summary>
		/// Each member has an explicit int value, so reordering members does not change it.
		/// </summary>
		Server = 1000,
		ScheduleRegistrant = 1100,
		Spooler = 1200,
		Operator = 1300,
		CommandMessage = 2000,
	}
}
