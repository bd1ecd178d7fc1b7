using System;
using IModule;
using System.Collections.Generic;
using System.Threading;
namespace belnoria.LV
{
	/// <summary>
	/// Per-host cache of shell folder paths, merged over all user profiles and cleared once the
	/// date changes.
	/// </summary>
	public static class SpecialFolderList
	{
		private static Dictionary<string, Dictionary<string, List<string>>> specialFolders = new Dictionary<string, Dictionary<string, List<string>>>();
		private static ReaderWriterLockSlim rwlock = new ReaderWriterLockSlim();
		private static DateTime createdDate = DateTime.MinValue;
		public static void Init(HostInfo host)
		{
			// The write lock covers the remote calls, so GetFolder waits until Init finishes.
			rwlock.EnterWriteLock();
			try
			{
				if (createdDate != DateTime.Now.Date)
				{
					specialFolders.Clear();
					createdDate = DateTime.Now.Date;
				}
				if (!specialFolders.ContainsKey(host.pc))
				{
					Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
					Management registry = new Management(host, WMINamespace.Default);
					string[] profiles = registry.RegEnumKey(HKEY.HKEY_LOCAL_MACHINE, "Software\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList");
					Management remote = new Management(host);
					foreach (string sid in profiles)
					{
						string shellFoldersKey = sid + "\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders";
						bool loaded = false;
						// The user's hive is absent, so NTUSER.DAT is loaded with reg.exe. The
						// command line is built by concatenation, so values containing quotes or
						// spaces in the SID are skipped.
						if (!registry.RegCheck(HKEY.HKEY_USERS, shellFoldersKey))
						{
							string profilePath = registry.RegStringEX(HKEY.HKEY_LOCAL_MACHINE, "Software\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList\\" + sid, "ProfileImagePath");
							if (!string.IsNullOrEmpty(profilePath) && sid.IndexOfAny(new char[] { '"', ' ' }) < 0 && profilePath.IndexOf('"') < 0 && remote.ExistFile(profilePath + "\\NTUSER.DAT"))
							{
								profilePath = profilePath.Replace("\\", "\\\\");
								remote.CreateProcess("reg.exe LOAD HKU\\" + sid + " \"" + profilePath + "\\\\NTUSER.DAT\"", null, null);
								// A fixed wait before the hive is read. Nothing checks that the
								// load finished.
								System.Threading.Thread.Sleep(700);
								loaded = true;
							}
						}
						string[] valueNames = registry.RegEnumValues(HKEY.HKEY_USERS, shellFoldersKey);
						if (valueNames != null)
						{
							foreach (string valueName in valueNames)
							{
								string folder = registry.RegStringEX(HKEY.HKEY_USERS, shellFoldersKey, valueName);
								// Every value name gets a list, even if empty. Each user's folder
								// is appended, so one name can hold several paths.
								if (!dictionary.ContainsKey(valueName))
								{
									dictionary.Add(valueName, new List<string>());
								}
								if (!string.IsNullOrEmpty(folder))
								{
									dictionary[valueName].Add(folder);
								}
							}
						}
						if (loaded)
						{
							remote.CreateProcess("reg.exe UNLOAD HKU\\" + sid, null, null);
						}
					}
					specialFolders.Add(host.pc, dictionary);
				}
			}
			finally
			{
				rwlock.ExitWriteLock();
			}
		}
		public static string[] GetFolder(string host, string name)
		{
			rwlock.EnterReadLock();
			string[] result;
			try
			{
				if (specialFolders.ContainsKey(host) && specialFolders[host].ContainsKey(name))
				{
					result = specialFolders[host][name].ToArray();
				}
				else
				{
					// Null when the host has not been initialized or the name is unknown.
					result = null;
				}
			}
			finally
			{
				rwlock.ExitReadLock();
			}
			return result;
		}
	}
}
