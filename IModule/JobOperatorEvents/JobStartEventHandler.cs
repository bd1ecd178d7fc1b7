/*
 * Declares the callback signature for events that pass the raising object and a JobStartEventArgs.
 */
namespace IModule.JobOperatorEvents
{
    public delegate void JobStartEventHandler(object sender, JobStartEventArgs e);
}
