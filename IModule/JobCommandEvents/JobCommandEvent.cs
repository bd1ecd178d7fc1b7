using System;

namespace IModule.JobCommandEvents
{
	/// <summary>
	/// Description of CommandEvent.
	/// </summary>
	public enum CommandEvent : int
	{
		All = 0,
		Initialize = 100,
		InitialState = 200,
		Proceed = 300,
		Suspend = 400,
		Resume = 500,
		Initialize_Begin = Initialize,
		initialize = Initialize,
		Init = Initialize,
		InitialState_Begin = InitialState,
		Prepare = InitialState,
		Proceed_Begin = Proceed,
		proceed = Proceed,
		Execute = Proceed,
		Run = Proceed,
		Suspend_Begin = Suspend,
		suspend = Suspend,
		ChangeState = Suspend,
		Resume_Begin = Resume,
		resume = Resume,
	}
	/// <summary>
	/// Description of EventState.
	/// </summary>
	public enum EventState : int
	{
		None = 0,
		Start = 10,
		Progress = 50,
		End = 90,
		START = Start,
		Sucsess = Start,
		Serializing = Progress,
		END = End,
		Done = End,
		Complete = End,
		Finish = End,
	}
	public delegate void JobCommandDoneEventHandler(object sender, JobCommandDoneEventArgs e);
	public delegate void JobCommandEventHandler(object sender, JobCommandEventArgs e);
	public delegate void JobCommandInitializedEventHandler(object sender, JobCommandInitializedEventArgs e);
	public delegate void JobCommandProgressEventHandler(object sender, JobCommandProgressEventArgs e);
}
