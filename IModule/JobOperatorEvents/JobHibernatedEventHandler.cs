/*
 * Declares the callback signature for events that pass the raising object and a
 * JobHibernatedEventArgs.
 */
namespace IModule.JobOperatorEvents
{
    public delegate void JobHibernatedEventHandler(object sender, JobHibernatedEventArgs e);
}
