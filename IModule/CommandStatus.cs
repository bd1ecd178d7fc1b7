/*
 * Lists the numbered states a queued command's status can hold, from Wait at 0 up to Error at 6.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Net.Sockets;
using IModule;
using System.Security.Cryptography.X509Certificates;

namespace IModule {
	/// <summary>
	/// CommandStatus
	/// </summary>
	public enum CommandStatus : int {
		Wait = 0,
		Active = 1,
		Done = 2,
		Restore = 3,
		Abort = 4,
		Cancel = 5, 
		Error =6
	}
}
