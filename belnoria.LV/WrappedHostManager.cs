/*
 * Adds a licence check to host lookups. newHostInfo admits the host id against the licence host
 * limit and, when it is refused, logs the refusal and returns null. GetHostInfo and HostIdList
 * pass straight through to HostManager without any check.
 */
using System.Collections.Generic;
using IModule;

namespace belnoria.LV {
	public class WrappedHostManager : IModule.IHostManager {
		private HostManager hm;

		public WrappedHostManager() {
			this.hm = new HostManager();
		}

		public void Init() {
			hm.Init();
		}

		public HostInfo newHostInfo(int hostid) {
			bool go = true;
			try	{
				DefaultLicenseChecker.Instance.checkMax(this.GetType(), hostid);
			}catch (IModule.JobCommandExceptions.NoLicenseException ex)	{
				// The logger receives the message and the details in slots 5 and 6 of a ten-slot
				// argument array.
				object[] args = new object[10];
				args[5] = ex.Message;
				args[6] = ex.details;
				Logger.Write(this, IModule.EventLevel.Error,1000, args);
				go = false;
			}
			if (go) {
				return hm.newHostInfo(hostid);
			}else{
				return null;
			}
		}

		public HostInfo GetHostInfo(int hostid) {
			return hm.newHostInfo(hostid);
		}

		public List<int> HostIdList() {
			return hm.HostIdList();
		}
	}

}
