/*
 * Finds the newest dated folder under a host's repository directory that is not today's, purges
 * dated folders older than a retention period, and publishes the result to the shared command
 * context. InitialState fills a serializable State from context values, and Proceed then calls
 * SetPrevDirectory. Suspend and Resume persist State as XML in the job directory, so a resumed job
 * skips InitialState. SetPrevDirectory reads state, so InitialState or Resume must run before
 * Proceed.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace belnoria.LV.Commands
{
    #region [Command] GetPrevDirectoryCommand
    public class GetPrevDirectoryCommand : DefaultJobCommand
    {
        /// <summary>
        /// Kept as public fields so the XML serializer used by Suspend and Resume can write and
        /// read every value: path is the per-host folder, day the retention count in days, and now
        /// the job's reference time.
        /// </summary>
        public class State
        {
            public string path;
            public int day;
            public DateTime now;

            public void Init()
            {

            }
        }
        public State state;
        /// <summary>
        /// File name under Jobdirectory where Suspend writes State and Resume reads it back.
        /// </summary>
        string xmlfilename = "GetPrevDirectoryCommand.xml";
        public GetPrevDirectoryCommand() { }
        public GetPrevDirectoryCommand(string directory, IModule.CommandContext context)
        {
            this.Jobdirectory = directory;
            this.Context = context;
        }
        
        #region [initialize][initial state]
        /// <summary>
        /// Sets the same two fields as the directory/context constructor, framed by start and end
        /// events, and leaves state untouched.
        /// </summary>
        public override void Initialize(string jobdirectory, IModule.CommandContext context)
        {
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Initialize, IModule.JobCommandEvents.EventState.Start));

            this.Jobdirectory = jobdirectory;
            this.Context = context;

            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Initialize, IModule.JobCommandEvents.EventState.End));
        }
        public override void InitialState()
        {
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.InitialState, IModule.JobCommandEvents.EventState.Start));

            this.state = new State();
            this.state.Init();

            string repository;
            object o;
            this.Context.Get("Repository", out o);
            repository = (string)o;
            this.Context.Get("host", out o);
            IModule.HostInfo host = (IModule.HostInfo)o;
            // The folder scanned later is the repository root joined with the host's pc value.
            this.state.path = Path.Combine(repository, host.pc);
            this.Context.Get("NowDate", out o);
            this.state.now = DateTime.Parse((string)o);

            // TTL is optional. When present it is parsed as a whole number of days; when absent,
            // int.MaxValue clamps the window to TimeSpan.MaxValue below, so nothing is purged.
            if (this.Context.Get(IModule.StaticStrings.TTL, out o))
            {
                this.state.day = int.Parse((string)o);
            }
            else
            {
                this.state.day = int.MaxValue;
            }


            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandInitializedEventArgs());
        }
        public void SetPrevDirectory()
        {
            DateTime dt = DateTime.MinValue;
            // The window is day minus one, clamped so that a huge TTL does not overflow the
            // TimeSpan constructor. Example: day 7 gives 6 days; with now at 10:00, a folder dated
            // six days earlier (midnight) is 6 days 10 hours old, which is over the window, so it
            // is deleted.
            TimeSpan eday = (state.day - 1 >= TimeSpan.MaxValue.Days)
                ? TimeSpan.MaxValue
                : new System.TimeSpan(state.day - 1, 00, 00, 00);
        
            if (Directory.Exists(state.path))
            {

                DirectoryInfo dir = new DirectoryInfo(state.path);
                // Only top-level folders whose names follow the year/month/day pattern are
                // considered, and only those that DateTime.TryParse accepts; all others are
                // ignored.
                DirectoryInfo[] dirInfos = dir.GetDirectories("*年*月*日", SearchOption.TopDirectoryOnly);

                for (int i = 0; i < dirInfos.Length; i++)
                {                                        
                    DateTime t;
                    if (DateTime.TryParse(dirInfos[i].Name, out t))
                    {
                        // day 0 turns purging off. A folder that is too old is deleted and never
                        // becomes a candidate; a failed delete raises warning 560 and the scan
                        // continues.
                        if (state.day != 0 && (this.state.now - t) > eday)
                        {
                            this.OnRaiseEvent(new IModule.JobCommandEvents.JobCommandProgressEventArgs(550));
                            try { FileSystemManager.DeleteDirectory(dirInfos[i].FullName); }
                            catch (Exception)
                            {
                                OnRaiseEvent(new IModule.JobCommandEvents.JobCommandProgressEventArgs(560, IModule.EventLevel.Warning));
                            }
                        }
                        else if (t > dt && t.Date != this.state.now.Date)
                        {
                            // Keeps the latest surviving date that is not today's, so a rerun on
                            // the same day still points at the previous folder.
                            dt = t;
                        }
                    }
                }
                // Folders with the _NG suffix are only purged by the same age rule; they are never
                // chosen as the previous folder.
                dirInfos = dir.GetDirectories("*年*月*日_NG", SearchOption.TopDirectoryOnly); 
                for (int i = 0; i < dirInfos.Length; i++)
                {
                    DateTime t;
                    if (DateTime.TryParse(dirInfos[i].Name.Replace("_NG", ""), out t))
                    {
                        if (state.day != 0 && (this.state.now - t) > eday)
                        {
                            this.OnRaiseEvent(new IModule.JobCommandEvents.JobCommandProgressEventArgs(550));
                            try { FileSystemManager.DeleteDirectory(dirInfos[i].FullName); }
                            catch (Exception)
                            {
                                OnRaiseEvent(new IModule.JobCommandEvents.JobCommandProgressEventArgs(560, IModule.EventLevel.Warning));
                            }
                        }
                    }
                }
            }

            // With no candidate, dt is still DateTime.MinValue: FirstTime becomes true, and that
            // minimum date is still written as PrevDate in the same pattern.
            if (dt == DateTime.MinValue)
            {
                Context.Put("FirstTime", true);
            }
            else
            {
                Context.Put("FirstTime", false);
            }
            Context.Put("PrevDate", dt.ToString( "yyyy年MM月dd日"));

            
        }
        #endregion

        #region [proceed][suspend][resume][roleback]
        public override void Proceed()
        {
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Proceed, IModule.JobCommandEvents.EventState.Start));

            // Check runs outside the try, so its exceptions propagate unchanged, while any failure
            // in SetPrevDirectory is rethrown as JobCommandException 530 with the original message
            // and stack trace.
            Check();
            try
            {
                SetPrevDirectory();
            }
            catch (Exception e)
            {
                throw new IModule.JobCommandExceptions.JobCommandException(530, e.Message, e.StackTrace);
            }
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandDoneEventArgs());
        }
        public override void Suspend()
        {
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Suspend, IModule.JobCommandEvents.EventState.Start));

            IModule.Serializer<State>.Suspend(this.state, Path.Combine(this.Jobdirectory, this.xmlfilename));

            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandSerializedEventArgs());
        }
        public override void Resume()
        {
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Resume, IModule.JobCommandEvents.EventState.Start));

            // A null result means no usable saved state and stops the resume with
            // CanNotResumeException.
            state = IModule.Serializer<State>.Resume(Path.Combine(this.Jobdirectory, this.xmlfilename)); 
            
            if (state == null)
            {
                throw new IModule.JobCommandExceptions.CanNotResumeException();
            }
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandResumedEventArgs());
        }
        public override void Roleback()
        {
            throw new NotImplementedException();
        }
        #endregion

        public override string Name
        {
            get { return "GetPrevDirectoryCommand"; }
        }
    }
    #endregion
}
