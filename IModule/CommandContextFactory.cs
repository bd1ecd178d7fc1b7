namespace IModule
{
	/// <summary>
	/// Description of CommandFactory.
	/// </summary>
	public interface CommandContextFactory
	{
		/// <summary>
		/// CommandContextFactoryBuilder.newCommandContextFactory returns implementations of this
		/// interface.
		/// </summary>
		CommandContext newCommandContext();
		string Name { get; }
	}
}
