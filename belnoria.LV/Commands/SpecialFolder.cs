using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.IO;
using IModule;
using IModule.SerializableCollections;
using IModule.JobCommandEvents;
using IModule.JobCommandExceptions;

namespace belnoria.LV.Commands
{
	/// <summary>
	/// Splits the target list, expands %NAME% entries per host, and puts the de-duplicated result
	/// into the context as "targetlist".
	/// </summary>
	public class SpecialFolder : DefaultJobCommand
	{
		#region IJobCommand
		public override void Suspend()
		{
			OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.Suspend, EventState.Progress));
			Serializer<State>.Suspend(state, Path.Combine(Jobdirectory, xmlfilename));
			OnRaiseEvent(new JobCommandSerializedEventArgs());
		}
		string xmlfilename = "SpecialFolder.xml";
        Management m;

		public override void Initialize(string jobdirectory, CommandContext context)
		{
			OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.Initialize, EventState.Start));
			Jobdirectory = jobdirectory;
			Context = context;
			OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.Initialize, EventState.End));
		}
		public override void InitialState()
		{
			OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.InitialState, EventState.Start));
			state = new State();
			state.init();
			SplitPath();
            object obj;
            Context.Get("host", out obj);
            state.host = (IModule.HostInfo)obj;
            Context.Get("FamilyId", out obj);
            state.familyId = (int)obj;
			OnRaiseEvent(new JobCommandInitializedEventArgs());
		}
		public override string Name
		{
			get { return "SpecialFolder"; }
		}
		#region InitialState
		private void SplitPath()
		{
			object obj;
			Context.Get("target", out obj);
			string path = (string)obj;
			// Only a semicolon directly followed by a drive such as "D:\" separates entries. Other
			// semicolons stay in the path, so "C:\a;b;D:\c" gives "C:\a;b" and "D:\c".
			path = Regex.Replace(path, @";(?<drive>[a-zA-Z]:\\)", @"|${drive}");
			string[] strarray = path.Split(new char[] { '|' });
			foreach (string s in strarray)
			{
				// Entries are pushed in order, so Proceed handles the last one first.
				state.pathStack.Push(s);
			}
		}
		/// <summary>
		/// Sorts and reverses the caller's list in place. A descending order puts a path ahead of
		/// its shorter prefixes, so each entry only needs to look at later ones.
		/// </summary>
		private List<string> RemoveRepeat(List<string> targets)
		{
			List<string> list = new List<string>();
			targets.Sort();
			targets.Reverse();
			for (int i = 0; i < targets.Count; i++)
			{
				bool isAdd = true;
				for (int j = i + 1; j < targets.Count; j++)
				{
					// Of equal entries only the last copy is kept. A path that continues another
					// entry past a backslash is dropped, so "C:\a\b" goes when "C:\a" is present.
					if (targets[i] == targets[j])
					{
						isAdd = false;
						break;
					}
					else if (targets[i].StartsWith(targets[j])
							&& targets[i][targets[j].Length] == '\\')
					{
						IModule.MyConsole.WriteLine(targets[i] + " は他のサブディレクトリです");
						isAdd = false;
						break;
					}
				}
				if (isAdd)
					list.Add(targets[i]);
			}
			return list;
		}
		#endregion
		#region Execute
		#region PATH
		/// <summary>
		/// Only a path starting with % is expanded. The text between the first two % signs names
		/// the folder, and each folder found yields one path. Two folders for "%Desktop%\x" give
		/// two paths; none gives an empty array.
		/// </summary>
		private string[] GetSpecial2(string path)
		{
			List<string> list = new List<string>();
			if (path.StartsWith("%"))
			{
				string[] splitpath = path.Split(new char[] { '%' });
				if (splitpath.Length >= 2)
				{
					SpecialFolderList.Init(state.host);
					string spath = splitpath[1];
					var folders = SpecialFolderList.GetFolder(state.host.pc, spath);
					if (folders != null)
					{
						foreach (var file in folders)
						{
							list.Add(path.Replace("%" + spath + "%", file));
						}
					}
				}
			}
			return list.ToArray();
		}

		private string[] GetSpecial(string path)
		{
			List<string> list = new List<string>();
			if (path.StartsWith("%"))
			{
				string[] splitpath = path.Split(new char[] { '%' });
				if (splitpath.Length >= 2)
				{
					string spath = splitpath[1];

					m = new Management(state.host, WMINamespace.Default);
					//						 ProfileListのSIDを取得
					string[] subkeys = m.RegEnumKey(HKEY.HKEY_LOCAL_MACHINE, @"Software\Microsoft\Windows NT\CurrentVersion\ProfileList");
					foreach (string SID in subkeys)
					{

						bool isUnloadCloseExpected = true;
						string k = SID + @"\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
						if (m.RegCheck(HKEY.HKEY_USERS, k))
						{
							isUnloadCloseExpected = RegistryLock.check(state.host, SID);
						}
						else
						{
							//							 \\Host\のロード対象のユーザーhivefileを探す（ProfileListのPathを取得）
							string profilepath = m.RegStringEX(HKEY.HKEY_LOCAL_MACHINE,
								@"Software\Microsoft\Windows NT\CurrentVersion\ProfileList\" + SID, "ProfileImagePath");
							if (!string.IsNullOrEmpty(profilepath))
							{
								profilepath = profilepath.Replace(@"\", @"\\");
								RegistryLock.Load(state.host, SID, profilepath);
								System.Threading.Thread.Sleep(700);    //　hiveがLoadされてキーが見えるまでwaitしないと！！
							}
						}
						string value = m.RegString(HKEY.HKEY_USERS, k, spath);
						MyConsole.WriteLine(value);
						if (!string.IsNullOrEmpty(value))
						{
							list.Add(path.Replace("%" + spath + "%", value));
						}
						if (isUnloadCloseExpected)
							RegistryLock.UnLoad(state.host, SID);
					}
				}
			}
			return list.ToArray();
		}
		#endregion
		public override void Proceed()
		{
			OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.Proceed, EventState.Start));
			Check();
			FileMediator.Instance.NewCounter(state.familyId);
			// After each popped path the stack and collected list are saved, so a resumed job
			// continues with the remaining paths.
			while (state.pathStack.Count > 0)
			{
				string path = state.pathStack.Pop();
				if (path.StartsWith("%"))
				{
					string[] splist;
					try
					{
						splist = GetSpecial2(path);
					}
					catch (ManagementException me)
					{
						// WMI and COM failures become warnings carrying their error code. Anything
						// else becomes error 510.
						throw new JobCommandException(ExceptionType.Warning, 510, me.ErrorCode.ToString(), me.Message);
					}
					catch (System.Runtime.InteropServices.COMException e)
					{
						throw new JobCommandException(ExceptionType.Warning, 510, e.ErrorCode.ToString(), e.Message);
					}
					catch (Exception e)
					{
						throw new JobCommandException(510, e.Message, e.StackTrace);
					}
					if (splist != null)
						state.list.AddRange(splist);
				}
				else if (path != "")
					state.list.Add(path);
				Suspend();
			}
			Context.Put("targetlist", RemoveRepeat(state.list));
			OnRaiseEvent(new JobCommandDoneEventArgs());
		}
		#endregion
		public override void Resume()
		{
			OnRaiseEvent(new JobCommandEventArgs(EventLevel.Info, CommandEvent.Resume, EventState.Start));
			state = Serializer<State>.Resume(Path.Combine(Jobdirectory, xmlfilename));
			if (state == null)
			{
				throw new CanNotResumeException();
			}
			OnRaiseEvent(new JobCommandDoneEventArgs());
		}
		public override void Roleback()
		{
		}
		#endregion

		#region State
		public class State
		{
			public HostInfo host;
			public XmlStack<string> pathStack;
			public List<string> SIDs;
			public List<string> list = new List<string>();
			public int familyId;
			public void init()
			{
				pathStack = new XmlStack<string>();
				list = new List<string>();
				host = new HostInfo();
				SIDs = new List<string>();
			}
		}
		State state;
		#endregion
	}
}
