/*
 * Declares the callback signature for events that pass the raising object and a
 * JobSpoolerNotAddEventArgs.
 */
namespace IModule.JobSpoolerEvents
{
    public delegate void JobSpoolerNotAddEventHandler(object sender, JobSpoolerNotAddEventArgs e);
}
