namespace IModule {
	/// <summary>
	/// Description of JobCommandFactory.
	/// </summary>
	public interface JobCommandFactory
	{
		/// <summary>
		/// className selects which command to create; the directory and context are passed
		/// alongside it.
		/// </summary>
		JobCommand newJobCommand(string className, string jobdirectory, CommandContext context);
		string Name { get; }
	}
}
