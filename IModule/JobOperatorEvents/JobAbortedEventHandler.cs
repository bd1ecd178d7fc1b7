/*
 * Declares the callback signature for events that pass the raising object and a
 * JobAbortedEventArgs.
 */
namespace IModule.JobOperatorEvents
{
    public delegate void JobAbortedEventHandler(object sender, JobAbortedEventArgs e);
}
