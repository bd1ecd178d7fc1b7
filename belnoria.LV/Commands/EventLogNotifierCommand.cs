/*
 * Collects entries from the event log whose display name equals StaticStrings.belnoria. Entries
 * are filtered by entry type and a time window, then written to compressed XML attachment files.
 * InitialState must follow Initialize: it takes the window start from the context key "PrevTime",
 * uses the current time as the end, and stores that end as "PresentTime". Proceed scans the logs,
 * writes matches through Attachment, and puts the compressed file list into the context under
 * StaticStrings.Attachments. Suspend and Resume save and reload the window and level as XML in the
 * job directory.
 */
using IModule;
using JobCommandEvents = IModule.JobCommandEvents;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using belnoria.LV;

namespace belnoria.LV.Commands
{
	/// <summary>EventLogを取り出す。
	/// </summary>
	public class EventLogNotifierCommand : belnoria.LV.Commands.DefaultJobCommand
	{
		/// <summary>
		/// Name of the serialized State file, combined with Jobdirectory by both Suspend and
		/// Resume.
		/// </summary>
		private string xmlfilename = "EventLogNotifierCommand.xml";
		private State state;

		public override void Suspend() {
			OnRaiseEvent(new JobCommandEvents.JobCommandEventArgs(EventLevel.Info, JobCommandEvents.CommandEvent.Suspend, JobCommandEvents.EventState.Start));
			Serializer<State>.Suspend(state, Path.Combine(Jobdirectory, xmlfilename));
			OnRaiseEvent(new JobCommandEvents.JobCommandSerializedEventArgs());
		}

		public override void Initialize(string jobdirectory, CommandContext context) {
			OnRaiseEvent(new JobCommandEvents.JobCommandEventArgs(EventLevel.Info, JobCommandEvents.CommandEvent.Initialize, JobCommandEvents.EventState.Start));
			Jobdirectory = jobdirectory;
			Context = context;
			OnRaiseEvent(new JobCommandEvents.JobCommandEventArgs(EventLevel.Info, JobCommandEvents.CommandEvent.Initialize, JobCommandEvents.EventState.End));
		}

		public override void InitialState() {
			OnRaiseEvent(new JobCommandEvents.JobCommandEventArgs(EventLevel.Info, JobCommandEvents.CommandEvent.InitialState, JobCommandEvents.EventState.Start));
			state = new State();
			state.init();

			object prevtime;
			Context.Get("PrevTime", out prevtime);
			// "PrevTime" must be present and hold a string that DateTime.Parse accepts. A missing
			// key leaves null, and Parse then throws.
			state.from = DateTime.Parse((string)prevtime);
			state.to = DateTime.Now;
			// Stored with the current culture's format, which DateTime.Parse reads back under the
			// same culture.
			Context.Put("PresentTime",state.to.ToString());

			// By default info, warning and error entries all pass the filter, combined as flags.
			state.level = EventLevel.Info | EventLevel.Warning | EventLevel.Error;
			object s;
			int i;
			// A missing or non-integer "EntryType" keeps the default mask. Otherwise the integer
			// replaces the mask as a whole.
			if(Context.Get("EntryType",out s) && int.TryParse((string)s,out i)){
				state.level = (EventLevel) i;
			}

			OnRaiseEvent(new JobCommandEvents.JobCommandInitializedEventArgs());
		}

		public override string Name { get { return "EventLogNotifierCommand"; } }

		public override void Proceed() {
			OnRaiseEvent(new JobCommandEvents.JobCommandEventArgs(EventLevel.Info, JobCommandEvents.CommandEvent.Proceed, JobCommandEvents.EventState.Start));

			Check();
			List<Event> log = new List<Event>();

			try {
				EventLog[] logs = EventLog.GetEventLogs();
				// Both window timestamps are joined, each ending in an underscore, so the files of
				// one run share a prefix that names its window.
				string prefix = string.Format("{0}{1}",state.from.ToString("yyyy_MMdd-HHmmss_"),state.to.ToString("yyyy_MMdd-HHmmss_"));
				Attachment a = new Attachment(Operator.currentJobDirectory,prefix);


				foreach (EventLog eventLog in logs) {
					if (eventLog.LogDisplayName == StaticStrings.belnoria) {
						bool fl = false;
						// Each matching log gets up to three attempts. A failed attempt discards
						// its partial output through Clear and rescans from the start.
						int repeat = 3;
						Exception fe = null;
						do{
							try{
								foreach (EventLogEntry entry in eventLog.Entries) {
									EventLevel el = (EventLevel)entry.EntryType;
									// An entry is kept only if all its type bits lie within the
									// mask and its time is strictly between from and to. Entries
									// exactly at either bound are excluded.
									if((el & state.level) == el && state.from < entry.TimeGenerated && entry.TimeGenerated < state.to ){
										a.Add(new Event(eventLog.Log, entry));
									}
								}
								fl = false;
								// Success leaves the retry loop at once, with fl cleared.
								break;
							}
							catch(Exception e){
								fe = e;
								a.Clear();
								fl = true;
								repeat--;
							}
						}while(repeat > 0);
						// After three failed attempts, the last exception is rethrown wrapped. The
						// outer catch then turns it into JobCommandException code 510.
						if(fl){
							fe = new Exception(fe.Message, fe);
							throw fe;
						}
					}
				}
				// Close must come before GetFileList so the last open file is finished and added
				// to the list.
				a.Close();
				Context.Put(StaticStrings.Attachments, a.GetFileList());
			}
			catch (Exception e) {
				// Failures from Check are not converted here, because Check runs before this try.
				throw new IModule.JobCommandExceptions.JobCommandException(510,e.Message,e.StackTrace);
			}
			OnRaiseEvent(new JobCommandEvents.JobCommandDoneEventArgs());
		}

		public override void Resume() {
			OnRaiseEvent(new JobCommandEvents.JobCommandEventArgs(EventLevel.Info, JobCommandEvents.CommandEvent.Resume, JobCommandEvents.EventState.Start));
			// A null result means no saved state can be read, and the step fails with
			// CanNotResumeException.
			state = Serializer<State>.Resume(Path.Combine(Jobdirectory, xmlfilename));

			if (state == null) {
				throw new IModule.JobCommandExceptions.CanNotResumeException();
			}
			OnRaiseEvent(new JobCommandEvents.JobCommandResumedEventArgs());
		}

		public override void Roleback() {

		}
		public class State
		{
			public DateTime from,to;
			public EventLevel level;
			public void init() {
			}
		}

		/// <summary>
		/// Writes event XML fragments into numbered files named "&lt;prefix&gt;&lt;n&gt;event.xml"
		/// inside a root Events element. When the current file passes 5 MB it rolls over to a new
		/// one. Each finished file is compressed and the compressed paths are collected.
		/// </summary>
		public class Attachment
		{
			private List<string> attachlist = new List<string>();
			private FileStream fs;
			private StreamWriter sw;
			private int filenum = 0;
			private string filepath,filename_time;
			private string currentFilename;
			private bool contents = false;
			public Attachment(string path,string time){
				this.filepath = path;
				this.filename_time = time;
				// Post-increment gives the first file number 0 and the next one 1.
				currentFilename = Path.Combine(filepath,string.Format("{0}{1}event.xml",filename_time,filenum++));
				fs = new FileStream(currentFilename, FileMode.Create);
				sw = new StreamWriter(fs);
				sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>");
	            sw.WriteLine("<Events>");
				contents = false;
			}
			public void Add(Event e){
				if(sw != null){
					sw.Write(e.ToXMLString());
					contents = true;
					// The limit is 1024*1024*5 = 5,242,880 bytes. Only bytes flushed from the
					// StreamWriter count, so a file can end somewhat past the limit.
					if(fs.Length>1024 * 1024 * 5){
						sw.WriteLine("</Events>");
						sw.Close();
                        string c = Compressor.Compress(currentFilename);
                        attachlist.Add(c);
						currentFilename = Path.Combine(filepath,string.Format("{0}{1}event.xml",filename_time,filenum++));
						fs = new FileStream(currentFilename, FileMode.Create);
						sw = new StreamWriter(fs);
						sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>");
						sw.WriteLine("<Events>");
						contents = false;
					}
				}
			}
			public void Close(){
				if(sw != null){
					sw.WriteLine("</Events>");
					sw.Close();
					// A file that received no entries is closed but not compressed or listed, so a
					// run with no matches returns an empty list.
					if(contents){
                        string c = Compressor.Compress(currentFilename);
                        attachlist.Add(c);
					}
				}
			}
			/// <summary>
			/// Deletes every compressed file listed so far and restarts numbering at 0.
			/// FileMode.Create then overwrites file 0.
			/// </summary>
			public void Clear(){
				Close();
				foreach(string dir in attachlist){
					System.IO.File.Delete(dir);
				}
				filenum = 0;
				attachlist.Clear();
				// 読み直した分を書くファイルを開き直す
				currentFilename = Path.Combine(filepath,string.Format("{0}{1}event.xml",filename_time,filenum++));
				fs = new FileStream(currentFilename, FileMode.Create);
				sw = new StreamWriter(fs);
				sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>");
				sw.WriteLine("<Events>");
				contents = false;
			}
			public List<string> GetFileList(){
				// Returns the live list itself rather than a copy.
				return this.attachlist;
			}
		}
	}
}
