/*
 * Sends one mail job whose values come from the command context: either a single message or one
 * message per attachment. Initialize must run first to set the job directory and context. After
 * that, InitialState fills a fresh State from context keys, or Resume reloads the State that
 * Suspend wrote as XML into the job directory. Proceed loads mail settings from the file named in
 * state.setting and sends. In attachment mode it calls Suspend after every mail, so the saved
 * attachment stack and counter track progress. Info and completion events mark the start and end
 * of each phase.
 */
using System;
using System.IO;
using IModule;

namespace belnoria.LV.Commands {

	public class MailSendCommand : belnoria.LV.Commands.DefaultJobCommand {
		/// <summary>
		/// Everything Proceed needs to continue the job; Suspend writes it and Resume reads it
		/// back, so the remaining attachments and mailNumber survive a restart.
		/// </summary>
		public class State {
			public DateTime timeFrom;
			public DateTime timeTo;
			/// <summary>
			/// mailTotal is the number of attachments, or 1 when there are none; mailNumber starts
			/// at 1 and is shown as N/Total in each attachment mail.
			/// </summary>
			public int mailTotal;
			public int mailNumber;

			public string from;
			public string to;
			public string subject;
			public string attachment;
			public IModule.SerializableCollections.XmlStack<string> attachments;
			public bool existAttach;
			public string message;

			public string setting;

			/// <summary>
			/// init must run before anything is pushed, since a new State has a null attachment
			/// stack.
			/// </summary>
			public void init(){
				attachment = "";
				attachments = new IModule.SerializableCollections.XmlStack<string>();
			}
		}

		private State state;
		private string xmlfilename = "MailSendCommand.xml";

		public override void Suspend(){
			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Suspend,IModule.JobCommandEvents.EventState.Start));
			IModule.Serializer<State>.Suspend(state,Path.Combine(Jobdirectory,xmlfilename));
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
			Context.Get("MailSetting",out obj);
			state.setting = (string)obj;
			Context.Get("MailFrom",out obj);
			state.from = (string)obj;
			Context.Get("MailTo" ,out obj);
			state.to = (string)obj;
			Context.Get("MailSubject",out obj);
			state.subject = (string)obj;
			Context.Get("MailMessage",out obj);
			state.message = (string)obj;
			if (Context.Get(StaticStrings.Attachment,out obj))	{
				state.attachment = (string)obj;
			}
			// attachcount becomes mailTotal: a list of 3 attachments gives 3 mails numbered 1/3 to
			// 3/3, while an absent or empty list gives 1 and a single mail.
			int attachcount = 0;
			if (Context.Get(StaticStrings.Attachments,out obj))	{
				var atts = (System.Collections.Generic.List<string>)obj;
				foreach(string att in atts){
					state.attachments.Push(att);
					attachcount++;
				}
				// Last Push -> Top
				if(atts.Count > 0) {
					state.existAttach = true;
				}else{
					state.existAttach = false;
					attachcount = 1;
				}
			}else{
				state.existAttach = false;
				attachcount = 1;
			}
			state.mailTotal = attachcount;
			state.mailNumber = 1;
			Context.Get("PrevTime",out obj);
			// DateTime.Parse throws if PrevTime or PresentTime is missing or unparseable, so
			// InitialState fails before anything is sent.
			state.timeFrom = DateTime.Parse((string)obj);
			Context.Get("PresentTime",out obj);
			state.timeTo = DateTime.Parse((string)obj);

			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandInitializedEventArgs());
		}

		public override string Name {
			get {
				return "MailSendCommand";
			}
		}

		public override void Proceed() {
			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Proceed,IModule.JobCommandEvents.EventState.Start));

			Check();

			// When the settings file is missing, nothing is sent, but progress code 570 is raised
			// and Done still follows.
			if(File.Exists(state.setting)){
				try	{
					MailSettings setting = IModule.Serializer<MailSettings>.Deserialize(state.setting);
					IModule.MailSend.Init(setting);
					if(state.existAttach){
						// Popping returns the attachments in reverse list order; each one leaves
						// the stack before Suspend saves, so a resumed run sends only those still
						// left.
						while (state.attachments.Count > 0)		{
							string attach = state.attachments.Pop();
							// mailNumber++ passes the current number and then advances it, so the
							// first mail shows 1 and the saved state already holds 2.
							IModule.MailSend.Send(state.from, state.to, state.subject, attach,
							     "{0}\r\n期間: {1} - {2}\r\n{3}/{4}通", state.message, state.timeFrom, state.timeTo, state.mailNumber++, state.mailTotal);
							// save
							Suspend();
						}
					}else{
						IModule.MailSend.Send(state.from, state.to, state.subject, state.attachment,
						     "{0}\r\n期間: {1} - {2}", state.message, state.timeFrom, state.timeTo);
					}
				}catch (Exception ex)	{
					// Any failure while loading settings or sending is rethrown as code 510,
					// carrying the original message and stack trace text.
					throw new IModule.JobCommandExceptions.JobCommandException(510, ex.Message, ex.StackTrace);
				}
			}else{
				OnRaiseEvent(new IModule.JobCommandEvents.JobCommandProgressEventArgs(570));
			}

			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandDoneEventArgs());
		}

		public override void Resume() {
			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Resume,IModule.JobCommandEvents.EventState.Start));
			state = IModule.Serializer<State>.Resume(Path.Combine(Jobdirectory,xmlfilename));
			if (state == null) {
				throw new IModule.JobCommandExceptions.CanNotResumeException();
			}
			OnRaiseEvent(new IModule.JobCommandEvents.JobCommandResumedEventArgs());
		}

		public override void Roleback() {
		}
	}
}
