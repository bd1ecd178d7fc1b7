/*
 * Declares the callback signature for events that pass the raising object and a
 * JobCommandSerializedEventArgs.
 */
namespace IModule.JobCommandEvents
{
    public delegate void JobCommandSerializedEventHandler(object sender, JobCommandSerializedEventArgs e);
}
