/*
 * One step of a reflection path for Dynamic.Get: a member name, its kind, and method arguments.
 */
using System;

namespace IModule
{
	/// <summary>
	/// Description of MessageParam.
	/// </summary>
	public struct MessageParam
	{
		public string name;
		public ParamType type;
		public object[] param;
	}
	public enum ParamType:int {
		Field = 0 ,
		Property = 1 ,
		Method = 2 ,
		Version = 3
	}
}
