/*
 * Builds a lookup of groups from the colony.xml unit tree and expands a group into the user ids of
 * that group and all of its nested groups. Init rebuilds only when the file's last-write time
 * differs from the stored one; the second constructor builds from a tree already loaded. Until a
 * build has run, the dictionary is null and lookups throw.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using IModule;

namespace belnoria.LV {
	/// <summary>
	/// children holds the ids of USER references and childgroup holds the ids of GROUP references.
	/// </summary>
	public class Group{
		public int id;
		public string name;
		public int parent;
		public List<int> children;
		public List<int> childgroup;

		public Group() {
			this.children = new List<int>();
			this.childgroup = new List<int>();
		}

	}

	public class GroupManager : IModule.IGroupManager {
		private Dictionary<int, Group> groups;

		private static string xmlfile = "colony.xml";

		private readonly string xmlpath;

		private DateTime filetime = DateTime.MinValue;

		public GroupManager() {
			xmlpath = Path.Combine(StaticStrings.ExecPath, xmlfile);
		}

		public void Init(){
			// filetime is stored only after the build succeeds, so a failed parse leaves it
			// unchanged and the next Init tries again.
			if (File.GetLastWriteTime(xmlpath) != filetime) {
				UNIT colony = UNIT.DeSerialize(xmlpath);
				GroupManagerBuild(colony);
				filetime = File.GetLastWriteTime(xmlpath);
			}
		}

		public GroupManager(UNIT colony) {
			GroupManagerBuild(colony);
		}

		public void GroupManagerBuild(UNIT colony) {
			groups = new Dictionary<int, Group>();
			AddGroupList(colony);
		}

		/// <summary>
		/// Walks units recursively; group ids must be unique across the whole tree, since
		/// Dictionary.Add throws on a duplicate, and REF nodes other than USER or GROUP are
		/// ignored.
		/// </summary>
		private void AddGroupList(UNIT unit) {
			if (unit.GROUP != null) {
				foreach (UNITGROUP g in unit.GROUP) {
					Group grp = new Group();
					grp.name = g.NAME;
					grp.id = int.Parse(g.id);
					if (g.REF != null) {
						foreach(REF r in g.REF){
							if (r.node == "USER") {
								grp.children.Add(int.Parse(r.id));
							}else if(r.node == "GROUP"){
								grp.childgroup.Add(int.Parse(r.id));
							}
						}
					}
					groups.Add(grp.id, grp);
				}
			}
			if (unit.UNIT1 != null) {
				foreach (UNIT sub in unit.UNIT1) {
					AddGroupList(sub);
				}
			}
		}

		public int[] GetGroupHost(int groupid) {
			return GetHosts(groupid).ToArray<int>();
		}

		/// <summary>
		/// Lazily yields direct users and then recurses into child groups: group 1 with user 10 and
		/// child group 2 holding user 20 gives 10, 20. A user reached through two branches appears
		/// twice, and an unknown id throws KeyNotFoundException.
		/// </summary>
		private IEnumerable<int> GetHosts(int id) {
			foreach (int user in groups[id].children) {
				yield return user;
			}
			foreach (int grp in groups[id].childgroup) {
				foreach (int child in GetHosts(grp)) {
					yield return child;
				}
			}
		}

		public override string ToString(){
			var str = new System.Text.StringBuilder();
			foreach(KeyValuePair<int, Group> kvp in groups){
				str.AppendFormat("{0} {1}\r\n USER: ", kvp.Key,kvp.Value.name);
				foreach(int c in kvp.Value.children){
					str.AppendFormat("{0} ", c);
				}
				str.Append("\r\n GROUP: ");
				foreach(int c in kvp.Value.childgroup){
					str.AppendFormat("{0} ", c);
				}
				str.AppendLine();
			}
			return str.ToString();
		}
	}
}
