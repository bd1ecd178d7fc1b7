/*
 * Declares a pluggable job command. It is initialized with a job directory and a command context,
 * driven by Proceed, Roleback, Suspend and Resume, and reports through initialized, progress,
 * done, resumed, serialized and general events.
 */
using System;
using IModule.JobCommandEvents;

namespace IModule
{
	/// <summary>
	/// Description of JobCommand.
	/// </summary>
	public interface JobCommand
	{
		string Name { get; }
		event JobCommandInitializedEventHandler Initialized;
		event JobCommandDoneEventHandler Done;
		event JobCommandResumedEventHandler Resumed;
		event JobCommandSerializedEventHandler Serialized;
		event JobCommandProgressEventHandler Progress;
		event JobCommandEventHandler RaiseEvent;
		JobOperator Operator { get; set; }
		CommandContext Context { get; set; }
		string Jobdirectory { get; set; }
		void Proceed();
		void Roleback();
		void Resume();
		void Suspend();
		void Initialize(string jobdirectory, CommandContext context);
		void InitialState();
	}
}
