/*
 * Counts registry hive loads per host and SID. A user's NTUSER.DAT is loaded into HKU on a host
 * only by the first Load, and unloaded only when the last matching UnLoad brings the count to
 * zero. The reg.exe commands run on the host through Management.CreateProcess, and their result is
 * returned; 0 is returned when no command was needed. All counting runs under one lock, which
 * stays held while the command runs.
 */
using System;
using System.Collections.Generic;
using IModule;

namespace belnoria.LV {
	public static class RegistryLock {

		/// <summary>
		/// Keyed by host pc name and then by SID, giving the number of outstanding loads.
		/// </summary>
		private static Dictionary<string,Dictionary<string,int>> HostsSIDCount = new Dictionary<string,Dictionary<string,int>>();

		private static object syncObject = new object();

		public static uint UnLoad(IModule.HostInfo host,string SID) {
			lock (syncObject){
				uint result = 0;
				bool doprocess = false;

				// An UnLoad with no matching Load does nothing and returns 0.
				if (HostsSIDCount.ContainsKey(host.pc) && HostsSIDCount[host.pc].ContainsKey(SID)) {
					HostsSIDCount[host.pc][SID]--;
					if (HostsSIDCount[host.pc][SID] == 0) {
						HostsSIDCount[host.pc].Remove(SID);
						if (HostsSIDCount[host.pc].Count == 0) {
							HostsSIDCount.Remove(host.pc);
						}
						doprocess = true;
					}
				}
				if (doprocess) {
					IModule.MyConsole.WriteLine("unload " + SID);
					IModule.Management m = new Management(host);
					result = m.CreateProcess("reg.exe UNLOAD HKU\\" + SID, null, null);
				}
				return result;
			}
		}

		public static uint Load(IModule.HostInfo host,string SID,string ntuserPath){
			// reject values that would alter the reg.exe command line (invalid parameter)
			if (string.IsNullOrEmpty(SID) || SID.IndexOfAny(new char[] { '"', ' ', '\t', '\r', '\n' }) >= 0
				|| (ntuserPath != null && ntuserPath.IndexOf('"') >= 0)) {
				// Rejected input returns 21 before any count is taken, so no UnLoad should follow
				// it.
				return 21;
			}
			lock (syncObject){
				uint result = 0;
				bool doprocess = false;

				// Two Loads for the same host and SID run reg.exe once and leave a count of 2; two
				// UnLoads are then needed before reg.exe UNLOAD runs.
				if (HostsSIDCount.ContainsKey(host.pc)) {
					if (HostsSIDCount[host.pc].ContainsKey(SID)) {
						HostsSIDCount[host.pc][SID]++;
						doprocess = false;
					}else{
						HostsSIDCount[host.pc].Add(SID, 1);
						doprocess = true;
					}
				}else{
					var dic = new Dictionary<string, int>();
					dic.Add(SID, 1);
					HostsSIDCount.Add(host.pc, dic);
					doprocess = true;
				}
				if (doprocess) {
					IModule.MyConsole.WriteLine("  load " + SID);
					IModule.Management management = new Management(host);
					// The hive path is wrapped in quotes so it may contain spaces, which is why
					// quotes inside it were rejected above.
					result = management.CreateProcess("reg.exe LOAD HKU\\" + SID + " \"" + ntuserPath + "\\\\NTUSER.DAT\"", null, null);
				}
				return result;
			}
		}

		/// <summary>
		/// check takes a reference when the hive is already counted, so a true result must be
		/// balanced by an UnLoad, just like a Load.
		/// </summary>
		public static bool check(IModule.HostInfo host, string SID) {
			lock (syncObject){
				if (HostsSIDCount.ContainsKey(host.pc) && HostsSIDCount[host.pc].ContainsKey(SID)) {
					HostsSIDCount[host.pc][SID]++;
					return true;
				}
				return false;
			}
		}
	}
}
