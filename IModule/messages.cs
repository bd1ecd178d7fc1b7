using System.ComponentModel;
using System.Diagnostics;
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
public partial class MESSAGES {
	
	private MESSAGESCLASS[] itemsField;
	
	[System.Xml.Serialization.XmlElementAttribute("CLASS", typeof(MESSAGESCLASS), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
	public MESSAGESCLASS[] Items {
		get {
			return this.itemsField;
		}
		set {
			this.itemsField = value;
		}
	}
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class MESSAGESCLASS {
	
	private MESSAGESCLASSEVENT[] eVENTField;
	
	private string nameField;
	
	[System.Xml.Serialization.XmlElementAttribute("EVENT", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
	public MESSAGESCLASSEVENT[] EVENT {
		get {
			return this.eVENTField;
		}
		set {
			this.eVENTField = value;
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
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class MESSAGESCLASSEVENT {
	
	private string[] mESSAGEField;
	
	private MEMBER[] mEMBERField;
	
	private string idField;
	
	[System.Xml.Serialization.XmlElementAttribute("MESSAGE")]
	public string[] MESSAGE {
		get {
			return this.mESSAGEField;
		}
		set {
			this.mESSAGEField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("MEMBER")]
	public MEMBER[] MEMBER {
		get {
			return this.mEMBERField;
		}
		set {
			this.mEMBERField = value;
		}
	}
	
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string id {
		get {
			return this.idField;
		}
		set {
			this.idField = value;
		}
	}
}
