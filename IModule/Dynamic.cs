/*
 * Walks an object by reflection along a chain of steps, where each step reads a field or a
 * property, calls a method, or takes the assembly version of the current object. Get feeds each
 * step's result into the next step.
 */
using System;
using System.Reflection;

namespace IModule
{
	/// <summary>
	/// Description of Dynamic.
	/// </summary>
	public class Dynamic
	{
		public static object Get(object obj, MessageParam[] param) {
			object o = obj;
			foreach (MessageParam p in param) {
				if (p.type == ParamType.Field) {
					o = GetField(o,p.name);
				}
				else if (p.type == ParamType.Property) {
					o = GetProperty(o,p.name);
				}
				else if (p.type == ParamType.Method) {
					o = ExecMethod(o,p.name,p.param);
				}
				else if (p.type == ParamType.Version) {
					o = GetVersion(o);
				}
				// Stopping here keeps a later step from calling GetType on null: if step one names
				// a field that does not exist, null comes back at once and step two never runs.
				if (o == null) {
					return null;
				}
			}
			return o;
		}
		
		public static object GetField (object obj,string name) {
			Type t = obj.GetType();
			// Only instance members are searched, public or not, so static fields with that name
			// are not found.
			FieldInfo fi = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (fi == null) {
				return null;
			}
			return fi.GetValue(obj);
		}
		public static object GetProperty (object obj,string name) {
			Type t = obj.GetType();
			PropertyInfo pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (pi == null) {
				return null;
			}
			return pi.GetValue(obj,null);
		}
		public static object ExecMethod (object obj,string name, object[] param) {
			Type t = obj.GetType();
			MethodInfo mi = t.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (mi == null) {
				return null;
			}
			int plength =mi.GetParameters().Length;
			// A null argument array skips the count check; otherwise a count mismatch returns null
			// before Invoke would throw.
			if (param != null && plength!= param.Length) {
				return null;
			}
			return mi.Invoke(obj,param);
		}
		public static object GetVersion(object obj) {
			Type t = obj.GetType();
			return t.Assembly.GetName().Version;
		}
		
	}
}
