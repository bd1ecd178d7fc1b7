/*
 * Small enums: a target as a single host or a group, and two WMI namespace choices.
 */
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Xml.Schema;
using IModule.JobCommandEvents;
using IModule.JobOperatorEvents;
using IModule.JobSpoolerEvents;

namespace IModule {
	public enum TargetType {
		HOST,GROUP
	}
	public enum WMINamespace {
		CIMV2,Default
	}
}
