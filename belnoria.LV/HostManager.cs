/*
 * Maps host ids from colony.xml to HostInfo records that hold the host's name and the uid and
 * password of its administrator user. Init reloads only when the file's write time has changed;
 * the other constructor builds from a tree already loaded. Lookups return null for ids that were
 * never added.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using IModule;

namespace belnoria.LV {
	public class HostManager : IModule.IHostManager {
		private Dictionary<int, HostInfo> hosts;

		private static string xmlfile = "colony.xml";

		private readonly string xmlpath;

		private DateTime filetime = DateTime.MinValue;

		public HostManager() {
			xmlpath = Path.Combine(StaticStrings.ExecPath, xmlfile);
		}

		public void Init(){
			if (File.GetLastWriteTime(xmlpath) != filetime) {
				UNIT colony = UNIT.DeSerialize(xmlpath);
				ReBuild(colony);
				filetime = File.GetLastWriteTime(xmlpath);
			}
		}

		// construct from colony instance.
		public HostManager(UNIT colony) {
			ReBuild(colony);
		}

		private void ReBuild(UNIT colony){
			hosts = new Dictionary<int, HostInfo>();
			AddHostList(colony);
		}

		private void AddHostList(UNIT unit) {
			// Users are looked up only within the same unit, so an administrator defined in a
			// different unit is not resolved and the host is skipped.
			Dictionary<string, UNITUSER> users = new Dictionary<string, UNITUSER>();
			if (unit.USER != null) {
				foreach (UNITUSER user in unit.USER) {
					// User ids must be unique within a unit; Add throws on a duplicate.
					users.Add(user.id, user);
				}
			}
			if (unit.HOST != null){
				foreach(UNITHOST host in unit.HOST){
					int hostid = int.Parse(host.id);
					string username = host.NAME;
					if (host.ADMINISTRATOR != null){
						// Only the first administrator entry is used; hosts with none, or whose
						// user id is unknown, are left out.
						string userid = host.ADMINISTRATOR[0].id;
						UNITUSER user;
						if (users.TryGetValue(userid, out user)) {
							string uid = user.uid;
							string passwd = user.passwd;
							// Host ids must be unique across the whole tree, since Add throws on a
							// duplicate.
							hosts.Add(hostid,new HostInfo(hostid,username,uid,passwd));
						}
					}
				}
			}
			if (unit.UNIT1 != null){
				foreach(UNIT sub in unit.UNIT1){
					AddHostList(sub);
				}
			}
		}

		/// <summary>
		/// Returns null for an unknown id instead of throwing.
		/// </summary>
		public HostInfo newHostInfo(int hostid){
			if (!hosts.ContainsKey(hostid)) {
				return null;
			}
			return hosts[hostid];
		}

		public HostInfo GetHostInfo(int hostid) {
			return newHostInfo(hostid);
		}

		public override string ToString(){
			var str = new System.Text.StringBuilder();
			foreach(KeyValuePair<int, HostInfo> kvp in hosts){
				str.AppendFormat("{0}: {1}, {2}, {3}\r\n",kvp.Key,kvp.Value.id,kvp.Value.pc,kvp.Value.user);
			}
			return str.ToString();
		}

		public List<int> HostIdList() {
			return hosts.Keys.ToList<int>();
		}

	}
}
