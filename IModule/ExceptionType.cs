namespace IModule
{
	/// <summary>
	/// Description of ExceptionType.
	/// </summary>
	public enum ExceptionType : int
	{
		/// <summary>
		/// Values are explicit, so reordering members keeps each number.
		/// </summary>
		Connect = 0,
		File = 1,
		Other = 2,
		Warning = 3,
		WMIQueryError = 4,
	}
}
