using IModule.JobCommandEvents;
using IModule.JobOperatorEvents;
using IModule.JobSpoolerEvents;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// Description of messages.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public partial class MEMBER {
	
	private MEMBERMETHODPARAM[] mETHODPARAMField;
	
	private MEMBER[] mEMBER1Field;
	
	private string nameField;
	
	private string typeField;
	
	[System.Xml.Serialization.XmlElementAttribute("METHODPARAM", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
	public MEMBERMETHODPARAM[] METHODPARAM {
		get {
			return this.mETHODPARAMField;
		}
		set {
			this.mETHODPARAMField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("MEMBER")]
	public MEMBER[] MEMBER1 {
		get {
			return this.mEMBER1Field;
		}
		set {
			this.mEMBER1Field = value;
		}
	}
	
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string name {
		get {
			return this.nameField;
		}
		set {
			this.nameField = value;
		}
	}
	
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string type {
		get {
			return this.typeField;
		}
		set {
			this.typeField = value;
		}
	}
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class MEMBERMETHODPARAM {
	
	private string typeField;
	
	private string valueField;
	
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string type {
		get {
			return this.typeField;
		}
		set {
			this.typeField = value;
		}
	}
	
	[System.Xml.Serialization.XmlTextAttribute()]
	public string Value {
		get {
			return this.valueField;
		}
		set {
			this.valueField = value;
		}
	}
}
