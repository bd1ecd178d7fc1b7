/*
 * Declares the callback signature for events that pass the raising object and a JobDoneEventArgs.
 */
namespace IModule.JobOperatorEvents
{
    public delegate void JobDoneEventHandler(object sender, JobDoneEventArgs e);
}
