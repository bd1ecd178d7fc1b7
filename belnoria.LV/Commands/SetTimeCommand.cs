/*
 * Records a point in time as the last-write time of an empty marker file, named from a template id
 * and a target id, in the time folder under the exec path. InitialState reads TargetId, TemplateId
 * and PresentTime from the context, or Resume reloads them from the settime.xml that Suspend
 * wrote. Proceed then creates the file and stamps its time. Initialize must run first so the job
 * directory and context are set.
 */
using System;
using System.IO;
using IModule;

namespace belnoria.LV.Commands {

	public class SetTimeCommand : belnoria.LV.Commands.DefaultJobCommand {

		public class State {
			public int targetid;
			public int templateid;
			public DateTime time;
			public void init(){

			}
		}

		private State state;
		public string xmlfilename = "settime.xml";

		public override void Suspend(){
			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Suspend,IModule.JobCommandEvents.EventState.Start));
			IModule.Serializer<State>.Suspend(state, Path.Combine(Jobdirectory, xmlfilename));
			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandSerializedEventArgs());
		}

		public override void Initialize(string jobdirectory,IModule.CommandContext context)	{
			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Initialize,IModule.JobCommandEvents.EventState.Start));
			this.Jobdirectory = jobdirectory;
			this.Context = context;
			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Initialize,IModule.JobCommandEvents.EventState.End));
		}

		public override void InitialState()	{
			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.InitialState,IModule.JobCommandEvents.EventState.Start));
			state = new State();
			state.init();

			object obj;
			// A missing TargetId becomes -1, so template 7 produces 7_-1.bin; TemplateId has no
			// such fallback, and the int cast throws on null.
			Context.Get("TargetId",out obj);
			if(obj != null){
				state.targetid = (int)obj;
			}else{
				state.targetid = -1;
			}
			Context.Get("TemplateId",out obj);
			state.templateid = (int)obj;
			Context.Get("PresentTime",out obj);
			state.time = DateTime.Parse((string)obj);

			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandInitializedEventArgs());
		}

		public override string Name {
			get {
				return "SetTimeCommand";
			}
		}

		public override void Proceed() {
			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Proceed,IModule.JobCommandEvents.EventState.Start));

			Check();

			try	{
				string target = Path.Combine(StaticStrings.ExecPath,StaticStrings.folder_time);
				if (!Directory.Exists(target)) {
					Directory.CreateDirectory(target);
				}
				// Template and target ids together pick the file, so running again for the same
				// pair overwrites the earlier time.
				string fname = string.Format("{0}_{1}.bin",state.templateid,state.targetid);
				// File.Create empties any existing marker and is closed at once, so no open handle
				// remains when the time is set; only the file's timestamp carries meaning.
				File.Create(Path.Combine(target,fname)).Close();
				// SetLastWriteTime treats state.time as local time.
				File.SetLastWriteTime(Path.Combine(target,fname), state.time);
			}catch (Exception ex)	{
				// Folder, create and timestamp errors are all reported as code 510.
				throw new IModule.JobCommandExceptions.JobCommandException(510, ex.Message, ex.StackTrace);
			}
			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandDoneEventArgs());
		}

		public override void Resume() {
			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Resume,IModule.JobCommandEvents.EventState.Start));
			state = IModule.Serializer<State>.Resume(Path.Combine(Jobdirectory, xmlfilename));
			if (state == null) {
				throw new IModule.JobCommandExceptions.CanNotResumeException();
			}
			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandResumedEventArgs());
		}

		public override void Roleback() {
		}
	}
}
