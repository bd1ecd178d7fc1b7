/*
 * Loads host groups from colony.xml in the executable's directory and resolves which hosts a group
 * contains, following nested group references. Init rebuilds only when the file's write time
 * differs from the last load. The UNIT constructor builds from a tree that is already loaded. The
 * build walks the UNIT tree recursively, collecting each group's direct host ids and sub-group ids
 * into a dictionary keyed by group id.
 */
namespace belnoria.LV
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
    using System.IO;
    using System.Text;
    using IModule;

	public class GroupInfo
    {
		public string name;
		public List<int> hosts;
		public List<int> groups;

		public GroupInfo() {
			hosts = new List<int>();
			groups = new List<int>();
		}
	}

    public class HostGroupManager : IHostGroupManager {
        private static string xmlfile = "colony.xml";
        private readonly string xmlpath;
        private Dictionary<int, GroupInfo> groups;
        public HostGroupManager() {
            this.xmlpath = Path.Combine(StaticStrings.ExecPath, xmlfile);
        }
        /// <summary>
        /// Starts at MinValue, so the first Init call always differs from it and loads the file.
        /// </summary>
        DateTime filetime = DateTime.MinValue;
        public void Init() {
            if(File.GetLastWriteTime(this.xmlpath) ==	filetime) return;
            UNIT colony = UNIT.DeSerialize(this.xmlpath);

            this.HostGroupManagerBuild(colony);
            filetime = File.GetLastWriteTime(this.xmlpath);
        }

		public HostGroupManager(UNIT colony) {
            this.HostGroupManagerBuild(colony);
        }

		public void HostGroupManagerBuild(UNIT colony) {
			// A fresh dictionary on each build, so a reload replaces all earlier groups.
			groups = new Dictionary<int, GroupInfo>();
            this.AddHostGroupList(colony);
		}

		private void AddHostGroupList(UNIT unit) {
			if (unit.HOSTGROUP != null) {
				foreach (UNITHOSTGROUP hostgroup in unit.HOSTGROUP) {
					// A non-numeric id makes int.Parse throw. A group id repeated anywhere in the
					// tree makes Dictionary.Add throw. REF nodes other than HOST and HOSTGROUP are
					// ignored.
					int id = int.Parse(hostgroup.id);
					GroupInfo ginfo = new GroupInfo();
					if (hostgroup.REF != null) {
						foreach (REF ref1 in hostgroup.REF) {
							if (ref1.node == "HOST")
								ginfo.hosts.Add(int.Parse(ref1.id));
							else if (ref1.node == "HOSTGROUP")
								ginfo.groups.Add(int.Parse(ref1.id));
						}
					}
					groups.Add(id,ginfo);
				}
			}
			if (unit.UNIT1 != null) {
				foreach (UNIT u in unit.UNIT1) {
					this.AddHostGroupList(u);
				}
				
			}
		}
		/// <summary>
		/// Yields direct hosts first, then expands sub-groups depth-first and lazily. An unknown
		/// group id throws KeyNotFoundException.
		/// </summary>
		private IEnumerable<int> GetHosts(int gid){
			foreach (int h in groups[gid].hosts){
				yield return h;
			}
			foreach (int gs in groups[gid].groups){
				foreach(int h in GetHosts(gs)){
					yield return h;
				}
			}
		}
        /// <summary>指定したホストグループに所属するホストの一覧を抽出
        /// </summary>
		public int[] GetGroupHost(int groupid) {
			// The set drops hosts reached by several paths. For example, group 1 with host 5 and
			// sub-group 2, which also holds host 5, yields 5 once.
			HashSet<int> array = new HashSet<int>();
			foreach(int h in GetHosts(groupid)){
				array.Add(h);
			}
			return array.ToArray();
		}

		public override string ToString() {
			StringBuilder b = new StringBuilder();
			
			foreach(KeyValuePair<int,GroupInfo> ge in this.groups){
				b.AppendFormat("{0} {1}\r\n HOST: ",ge.Key,ge.Value.name);
				foreach (int h in ge.Value.hosts){
					b.AppendFormat("{0} ",h);
				}
				b.Append("\r\n HOSTGROUP: ");
				foreach (int h in ge.Value.groups){
					b.AppendFormat("{0} ",h);
				}
				b.AppendLine();
			}
			return b.ToString();
		}
    }
}
