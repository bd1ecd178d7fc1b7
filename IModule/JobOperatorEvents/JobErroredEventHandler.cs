/*
 * Declares the callback signature for events that pass the raising object and a
 * JobErroredEventArgs.
 */
namespace IModule.JobOperatorEvents
{
    public delegate void JobErroredEventHandler(object sender, JobErroredEventArgs e);
}
