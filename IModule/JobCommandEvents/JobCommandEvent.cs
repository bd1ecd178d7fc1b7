/*
 * Defines the codes that tag job command events and the delegates that carry them. CommandEvent
 * values are multiples of 100 and EventState values stay below 100.
 */
using System;

namespace IModule.JobCommandEvents
{
	/// <summary>
	/// Description of CommandEvent.
	/// </summary>
	public enum CommandEvent : int
	{
		/// <summary>
		/// All is zero, a value that no single step uses.
		/// </summary>
		All = 0,
		Initialize = 100,
		InitialState = 200,
		Proceed = 300,
		Suspend = 400,
		Resume = 500,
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
	}
	public delegate void JobCommandDoneEventHandler(object sender, JobCommandDoneEventArgs e);
	public delegate void JobCommandEventHandler(object sender, JobCommandEventArgs e);
	public delegate void JobCommandInitializedEventHandler(object sender, JobCommandInitializedEventArgs e);
	public delegate void JobCommandProgressEventHandler(object sender, JobCommandProgressEventArgs e);
}
