/*
 * Declares the callback signature for events that pass the raising object and a
 * JobSpoolerAddedEventArgs.
 */
namespace IModule.JobSpoolerEvents
{
    public delegate void JobSpoolerAddedEventHandler(object sender, JobSpoolerAddedEventArgs e);
}
