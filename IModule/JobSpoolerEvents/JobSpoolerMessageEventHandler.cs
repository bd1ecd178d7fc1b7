/*
 * Declares the callback signature for events that pass the raising object and a
 * JobSpoolerMessageEventArgs.
 */
namespace IModule.JobSpoolerEvents
{
    public delegate void JobSpoolerMessageEventHandler(object sender, JobSpoolerMessageEventArgs e);
}
