namespace IModule
{
	/// <summary>
	/// Description of JobStatus.
	/// </summary>
	public enum JobStatus : int
	{
		/// <summary>
		/// Wait is 0, so an unassigned JobStatus field reads as Wait.
		/// </summary>
		Wait = 0,
		Active = 1,
		Done = 2,
		Restore = 3,
		Abort = 4,
		Cancel = 5,
	}
}
