/*
 * Abstract base for job commands. Subclasses implement the lifecycle steps and report through
 * OnRaiseEvent. The base holds the context, job directory and operator that those steps read.
 * Check hands the concrete command type to the license checker.
 */
using System;
namespace belnoria.LV.Commands
{
    using IModule;
    using JobCommandEvents = IModule.JobCommandEvents;
    using belnoria.LV;

    public abstract class DefaultJobCommand : IModule.JobCommand
    {
        public abstract void Initialize(string jobdirectory, IModule.CommandContext context);
        public abstract void InitialState();
        public abstract void Proceed();
        public abstract void Suspend();
        public abstract void Resume();
        public abstract void Roleback();
        public abstract string Name { get; }

        #region Events to Caller
        public event JobCommandEvents.JobCommandInitializedEventHandler Initialized;
        public event JobCommandEvents.JobCommandDoneEventHandler Done;
        public event JobCommandEvents.JobCommandResumedEventHandler Resumed;
        public event JobCommandEvents.JobCommandSerializedEventHandler Serialized;
        public event JobCommandEvents.JobCommandProgressEventHandler Progress;
        public event JobCommandEvents.JobCommandEventHandler RaiseEvent;

        /// <summary>
        /// Checks for subscribers before invoking, so raising an event with no handler attached
        /// does nothing instead of throwing. The command itself is passed as the sender.
        /// </summary>
        protected virtual void OnRaiseEvent(JobCommandEvents.JobCommandEventArgs e)
        {
            if (RaiseEvent != null)
            {
                RaiseEvent(this, e);
            }
        }
        #endregion
		
		public void Check(){
			// GetType returns the runtime type, so the concrete subclass is checked, not this base
			// class.
			DefaultLicenseChecker.Instance.check(this.GetType());
		}

        #region setter getter
        /// <summary>
        /// These backing fields are plain pass-throughs. In the shown subclass, Initialize sets the
        /// context and directory. Operator must be assigned by the caller before Proceed, which
        /// reads its job directory.
        /// </summary>
        private IModule.CommandContext _context;
        private string _directory;
        private JobOperator _host;

        public IModule.CommandContext Context
        {
            get { return this._context; }
            set { this._context = value; }
        }
        public string Jobdirectory
        {
            get { return this._directory; }
            set { this._directory = value; }
        }
        public JobOperator Operator
        {
            get { return this._host; }
            set { this._host = value; }
        }
        #endregion
    }
}
