/*
 * Finds and creates plugins of type T from DLL files. Find loads each DLL in a folder and records
 * every public, concrete class that implements interface T, keyed by full name along with its file
 * path. CreateInstance later loads that file again and creates the class, and a static overload
 * does the same from an explicit assembly path. Creation errors are written to the console and
 * give default(T).
 */
using System;
using IModule;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Collections.Generic;

namespace IModule {
	#region クラス定義部
	#endregion
	#region メソッド定義部
	
	public class PluginInfo<T>
	{
		string _location;
		string _className;

		private PluginInfo(string path, string cls)
		{
			_location = path;
			_className = cls;
		}
		
		public string Location { get { return _location; }}
		public string ClassName { get { return _className; }}
		
		public static Dictionary<string,PluginInfo<T>> Find(string pluginDir)
		{
			Dictionary<string,PluginInfo<T>> dict = new Dictionary<string,PluginInfo<T>>();
			// GetInterface matches by this full name, so T should be an interface; if T is a
			// class, nothing matches.
			string myname = typeof(T).FullName;
			// A missing folder throws, while a folder with no DLLs returns an empty dictionary.
			if (!System.IO.Directory.Exists(pluginDir)) {
				throw new System.ApplicationException("プラグインフォルダ\"" + pluginDir + "\"が見つかりませんでした。");
			}
			
			foreach (string dllpath in System.IO.Directory.GetFiles(pluginDir, "*.dll"))
			{
				try {
					System.Reflection.Assembly objAssembly =  System.Reflection.Assembly.LoadFrom(dllpath);
					foreach (Type t in objAssembly.GetTypes())
					{
						if (t.IsClass && t.IsPublic && !t.IsAbstract && t.GetInterface(myname) != null)
						{
							// If a second DLL holds a class with the same full name, Add throws,
							// and the catch then skips the rest of that DLL's types.
							dict.Add(t.FullName, new PluginInfo<T>(dllpath,t.FullName));
						}
					}
				}
				catch {
					// A DLL that fails to load, or whose types cannot be listed, is skipped
					// silently.
					continue;
				}
			}
			return dict;
		}
		
		public  T CreateInstance() {
			try {
				Assembly asm = System.Reflection.Assembly.LoadFrom(this.Location);
				return (T)asm.CreateInstance(this.ClassName);
			} catch (Exception ex) {
				Console.Write(ex.Message);
				return default(T);
			}
		}
		public static T CreateInstance(string assemblyName, string className) {
			T obj=default(T);
			try {
				System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(assemblyName);
				obj = (T)asm.CreateInstance(className);
			} catch (System.IO.FileNotFoundException) {
				Console.Error.WriteLine(@"アセンブリ {0} が見つかりません。", assemblyName);
			} catch (Exception ex) {
				Console.Write(ex.Message);
			}
			return obj;
		}
	}
	#endregion
}
