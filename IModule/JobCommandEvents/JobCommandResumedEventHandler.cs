/*
 * Declares the callback signature for events that pass the raising object and a
 * JobCommandResumedEventArgs.
 */
namespace IModule.JobCommandEvents
{
    public delegate void JobCommandResumedEventHandler(object sender, JobCommandResumedEventArgs e);
}
