using System;
using System.Collections.Generic;
using IModule.SerializableCollections;
using System.IO;
using IModule;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;
namespace belnoria.LV
{
	/// <summary>
	/// Per-host record. shares holds the created share names with their creation times.
	/// DeleteShares holds names whose deletion failed and will be retried.
	/// </summary>
	public class Shares
	{
		public string password;
		public int hostid;
		public string account;
		public XmlDictionary<string, DateTime> shares;
		public List<string> DeleteShares = new List<string>();
	}
	public class ShareMediator
	{
		/// <summary>
		/// Persisted to ShareList.xml. currentHost and currentShare track the entry being
		/// processed, are not serialized, and are cleared after each pass.
		/// </summary>
		public class State
		{
			[XmlIgnore]
			public HostInfo currentHost;
			[XmlIgnore]
			public string currentShare;
			public XmlDictionary<string, Shares> shareList = new XmlDictionary<string, Shares>();
			public State()
			{
			}
			/// <summary>
			/// Retries pending deletions. NotFound counts as deleted. Any other exception stops
			/// this host's loop, and its remaining names stay pending.
			/// </summary>
			public void DeleteShare()
			{
				List<string> list = new List<string>();
				foreach (string current in this.shareList.Keys)
				{
					this.currentHost = new HostInfo(this.shareList[current].hostid, current, this.shareList[current].account, this.shareList[current].password);
					Management management = new Management(this.currentHost);
					List<string> deleted = new List<string>();
					foreach (string shareName in this.shareList[current].DeleteShares)
					{
						this.currentShare = shareName;
						// Nonzero means failure unless DeleteShare returns 0.
						uint num = 1u;
						uint messageId;
						try
						{
							num = management.DeleteShare(shareName);
						}
						catch (ManagementException ex)
						{
							if (ex.ErrorCode == ManagementStatus.NotFound)
							{
								num = 0u;
								messageId = 100u;
							}
							else
							{
								messageId = 101u;
							}
							object[] args = new object[11];
							args[5] = ex.Message;
							args[7] = EventMessage.GetMessage(messageId, this);
							Logger.Write(this, EventLevel.Info, 1000u, args);
						}
						catch (Exception ex)
						{
							object[] args = new object[11];
							args[5] = ex.Message;
							args[7] = EventMessage.GetMessage(110u, this);
							Logger.Write(this, EventLevel.Info, 1000u, args);
							break;
						}
						if (num == 0u)
						{
							deleted.Add(shareName);
						}
					}
					// Removals are collected first, because changing a list inside its own foreach
					// throws.
					foreach (string shareName in deleted)
					{
						this.shareList[current].DeleteShares.Remove(shareName);
					}
					if (this.shareList[current].shares.Count == 0 && this.shareList[current].DeleteShares.Count == 0)
					{
						list.Add(current);
					}
					// Saved after each host, so progress survives a failure on a later host.
					Serializer<State>.Suspend(this, Path.Combine(StaticStrings.ExecPath, XmlFile));
				}
				// Hosts are removed after the loop for the same foreach reason. A host is dropped
				// only when both lists are empty.
				foreach (string host in list)
				{
					this.shareList.Remove(host);
				}
				this.currentShare = "";
				this.currentHost = null;
			}
			/// <summary>
			/// Startup cleanup: every recorded share is tried and taken out of shares, and failures
			/// move to DeleteShares. Unlike DeleteShare, an exception does not stop the host's
			/// loop.
			/// </summary>
			public void DeleteShareOnStart()
			{
				List<string> list = new List<string>();
				foreach (string current in this.shareList.Keys)
				{
					this.currentHost = new HostInfo(this.shareList[current].hostid, current, this.shareList[current].account, this.shareList[current].password);
					Management management = new Management(this.currentHost);
					List<string> processed = new List<string>();
					foreach (string shareName in this.shareList[current].shares.Keys)
					{
						this.currentShare = shareName;
						uint num = 1u;
						uint messageId;
						try
						{
							num = management.DeleteShare(shareName);
						}
						catch (ManagementException ex)
						{
							if (ex.ErrorCode == ManagementStatus.NotFound)
							{
								messageId = 100u;
								num = 0u;
							}
							else
							{
								messageId = 101u;
							}
							object[] args = new object[11];
							args[5] = ex.Message;
							args[7] = EventMessage.GetMessage(messageId, this);
							Logger.Write(this, EventLevel.Info, 1000u, args);
						}
						catch (Exception ex)
						{
							object[] args = new object[11];
							args[5] = ex.Message;
							args[7] = EventMessage.GetMessage(110u, this);
							Logger.Write(this, EventLevel.Info, 1000u, args);
						}
						processed.Add(shareName);
						if (num != 0u)
						{
							this.shareList[current].DeleteShares.Add(shareName);
						}
					}
					foreach (string shareName in processed)
					{
						this.shareList[current].shares.Remove(shareName);
					}
					if (this.shareList[current].shares.Count == 0 && this.shareList[current].DeleteShares.Count == 0)
					{
						list.Add(current);
					}
				}
				foreach (string host in list)
				{
					this.shareList.Remove(host);
				}
				Serializer<State>.Suspend(this, Path.Combine(StaticStrings.ExecPath, XmlFile));
				this.currentShare = "";
				this.currentHost = null;
			}
		}
		private static ShareMediator instance = null;
		public HostInfo currentHost;
		public string currentShare;
		private static string XmlFile = "ShareList.xml";
		public State state = new State();
		private static object syncObject = new object();
		private ShareMediator()
		{
			if (File.Exists(Path.Combine(StaticStrings.ExecPath, XmlFile)))
			{
				this.state = Serializer<State>.Resume(Path.Combine(StaticStrings.ExecPath, XmlFile));
				// A file that fails to load gives a fresh state, and no startup cleanup runs.
				if (this.state == null)
				{
					this.state = new State();
					return;
				}
				this.state.DeleteShareOnStart();
			}
		}
		/// <summary>
		/// Double-checked lock, so the constructor and its startup cleanup run once.
		/// </summary>
		public static ShareMediator Instance
		{
			get
			{
				if (instance == null)
				{
					lock (syncObject)
					{
						if (instance == null)
						{
							instance = new ShareMediator();
						}
					}
				}
				return instance;
			}
		}
		public uint UnLoad(HostInfo host, string shareName)
		{
			lock (syncObject)
			{
				this.currentHost = host;
				this.currentShare = shareName;
				uint num = 1u;
				// Only shares recorded by Load are deleted. An unknown name returns 1 without a
				// remote call.
				if (this.state.shareList.ContainsKey(host.pc) && this.state.shareList[host.pc].shares.ContainsKey(shareName))
				{
					MyConsole.WriteLine("delete share {0}-{1}", host.pc, shareName);
					try
					{
						Management management = new Management(host);
						num = management.DeleteShare(shareName);
					}
					catch (ManagementException ex)
					{
						if (ex.ErrorCode == ManagementStatus.NotFound)
						{
							num = 0u;
						}
						else
						{
							object[] args = new object[10];
							args[5] = ex.Message;
							args[7] = EventMessage.GetMessage(100u, this);
							Logger.Write(this, EventLevel.Info, 1000u, args);
						}
					}
					catch (Exception ex)
					{
						object[] args = new object[10];
						args[5] = ex.Message;
						args[7] = EventMessage.GetMessage(101u, this);
						Logger.Write(this, EventLevel.Info, 1000u, args);
						num = 1u;
					}
					if (num == 0u)
					{
						this.state.shareList[host.pc].shares.Remove(shareName);
						if (this.state.shareList[host.pc].shares.Count == 0 && this.state.shareList[host.pc].DeleteShares.Count == 0)
						{
							this.state.shareList.Remove(host.pc);
						}
					}
					else
					{
						// A failed delete is moved to DeleteShares and retried at the start of the
						// next Load.
						this.state.shareList[host.pc].shares.Remove(shareName);
						this.state.shareList[host.pc].DeleteShares.Add(shareName);
					}
					Serializer<State>.Suspend(this.state, Path.Combine(StaticStrings.ExecPath, XmlFile));
				}
				return num;
			}
		}
		/// <summary>
		/// The sum wraps on overflow and may be negative. Drive "C" with -12345 gives "C-12345$".
		/// </summary>
		public int GetShareHash(HostInfo host)
		{
			return host.GetHashCode() + DateTime.Now.GetHashCode();
		}
		public uint Load(HostInfo host, string drive, string shareHash)
		{
			uint result = 0u;
			// Drive "C" with hash "12345" gives "C12345$". The trailing $ makes it a hidden share
			// on Windows.
			string shareName = drive + shareHash + "$";
			lock (syncObject)
			{
				this.currentHost = host;
				this.currentShare = shareName;
				// Pending deletions are retried first, under the same lock.
				this.state.DeleteShare();
				MyConsole.WriteLine("create share {0}-{1}", host.pc, shareName);
				if (this.state.shareList.ContainsKey(host.pc))
				{
					if (!this.state.shareList[host.pc].shares.ContainsKey(shareName))
					{
						this.state.shareList[host.pc].shares.Add(shareName, DateTime.Now);
					}
				}
				else
				{
					Shares shares = new Shares();
					shares.password = host.password;
					shares.hostid = host.id;
					shares.account = host.user;
					shares.shares = new XmlDictionary<string, DateTime>();
					shares.shares.Add(shareName, DateTime.Now);
					this.state.shareList.Add(host.pc, shares);
				}
				// The share is recorded and saved before it is created, so a share left by a crash
				// is still deleted at the next startup. It stays recorded even when Create fails.
				Serializer<State>.Suspend(this.state, Path.Combine(StaticStrings.ExecPath, XmlFile));
				try
				{
					result = this.Create(shareName, drive, host);
				}
				catch (ManagementException ex)
				{
					object[] args = new object[10];
					args[4] = host.id;
					args[5] = ex.Message;
					args[6] = ex.TargetSite;
					args[7] = EventMessage.GetMessage(200u, this);
					Logger.Write(this, EventLevel.Info, 1000u, args);
					result = 1u;
				}
				catch (COMException ex)
				{
					object[] args = new object[10];
					args[4] = host.id;
					args[5] = ex.Message;
					args[7] = EventMessage.GetMessage(201u, this);
					Logger.Write(this, EventLevel.Info, 1000u, args);
					result = 1u;
				}
				return result;
			}
		}
		private uint Create(string shareName, string drive, HostInfo host)
		{
			Management management = new Management(host);
			// The share root is the drive root, for example "C:\".
			return management.CreateShare2(shareName, drive + ":\\", host.pc, host.user, host.DecryptPass);
		}
	}
}
