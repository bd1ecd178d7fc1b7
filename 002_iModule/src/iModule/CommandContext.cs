namespace IModule
{
    /// <summary>
    /// Description of CommandContext.
    /// </summary>
    public interface CommandContext
    {
    }
}
