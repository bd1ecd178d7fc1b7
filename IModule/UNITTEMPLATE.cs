using System;
using IModule;
using System.Xml.Serialization;
using System.Xml;
using System.Diagnostics;
using System.ComponentModel;
using System.Xml.Schema;

namespace IModule {
	/// <summary>
	/// Description of UnitTemplate.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd",  "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public partial class UNITTEMPLATE {
		
		private REF[] tARGETField;
		
		private string oVERRIDEKEYField;
		
		private PARAMETER[] pARAMETERField;
		
		private COMMAND[] cOMMANDField;
		
		private UNITTEMPLATEEXCEPTION[] eXCEPTIONField;
		
		private string nameField;
		
		private string overrideField;
		
		private string idField;
		
		private string eventmailField;
		
		[System.Xml.Serialization.XmlElementAttribute("TARGET")]
		public REF[] TARGET {
			get {
				return this.tARGETField;
			}
			set {
				this.tARGETField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string OVERRIDEKEY {
			get {
				return this.oVERRIDEKEYField;
			}
			set {
				this.oVERRIDEKEYField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("PARAMETER", IsNullable=true)]
		public PARAMETER[] PARAMETER {
			get {
				return this.pARAMETERField;
			}
			set {
				this.pARAMETERField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("COMMAND")]
		public COMMAND[] COMMAND {
			get {
				return this.cOMMANDField;
			}
			set {
				this.cOMMANDField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("EXCEPTION", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public UNITTEMPLATEEXCEPTION[] EXCEPTION {
			get {
				return this.eXCEPTIONField;
			}
			set {
				this.eXCEPTIONField = value;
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
		public string @override {
			get {
				return this.overrideField;
			}
			set {
				this.overrideField = value;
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
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string eventmail {
			get {
				return this.eventmailField;
			}
			set {
				this.eventmailField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class UNITTEMPLATEEXCEPTION {
		
		private UNITTEMPLATEEXCEPTIONCATCH[] cATCHField;
		
		private UNITTEMPLATEEXCEPTIONCATCH[] dEFAULTField;
		
		[System.Xml.Serialization.XmlElementAttribute("CATCH", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public UNITTEMPLATEEXCEPTIONCATCH[] CATCH {
			get {
				return this.cATCHField;
			}
			set {
				this.cATCHField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("DEFAULT", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public UNITTEMPLATEEXCEPTIONCATCH[] DEFAULT {
			get {
				return this.dEFAULTField;
			}
			set {
				this.dEFAULTField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public partial class ROLLBACK {
		
		private string nameField;
		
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
	public partial class UNITTEMPLATEEXCEPTIONCATCHHIBERNATE {
		
		private string wakeupField;
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string wakeup {
			get {
				return this.wakeupField;
			}
			set {
				this.wakeupField = value;
			}
		}
	}
}
