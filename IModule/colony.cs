namespace IModule {
	/// <summary>
	/// colony.xml: ホスト、ユーザ、グループ、テンプレート、スケジュール、サーバ設定。
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public partial class UNIT {
		
		private UNITHOSTGROUP[] hOSTGROUPField;
		
		private UNIT[] uNIT1Field;
		
		private UNITTEMPLATE[] tEMPLATEField;
		
		private UNITSCHEDULE[] sCHEDULEField;
		
		private UNITGROUP[] gROUPField;
		
		private UNITHOST[] hOSTField;
		
		private UNITUSER[] uSERField;
		
		private UNITSERVER[] sERVERField;
		
		[System.Xml.Serialization.XmlElementAttribute("HOSTGROUP")]
		public UNITHOSTGROUP[] HOSTGROUP {
			get {
				return this.hOSTGROUPField;
			}
			set {
				this.hOSTGROUPField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("UNIT")]
		public UNIT[] UNIT1 {
			get {
				return this.uNIT1Field;
			}
			set {
				this.uNIT1Field = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("TEMPLATE")]
		public UNITTEMPLATE[] TEMPLATE {
			get {
				return this.tEMPLATEField;
			}
			set {
				this.tEMPLATEField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("SCHEDULE")]
		public UNITSCHEDULE[] SCHEDULE {
			get {
				return this.sCHEDULEField;
			}
			set {
				this.sCHEDULEField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("GROUP")]
		public UNITGROUP[] GROUP {
			get {
				return this.gROUPField;
			}
			set {
				this.gROUPField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("HOST")]
		public UNITHOST[] HOST {
			get {
				return this.hOSTField;
			}
			set {
				this.hOSTField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("USER")]
		public UNITUSER[] USER {
			get {
				return this.uSERField;
			}
			set {
				this.uSERField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("SERVER")]
		public UNITSERVER[] SERVER {
			get {
				return this.sERVERField;
			}
			set {
				this.sERVERField = value;
			}
		}
		
		public static UNIT DeSerialize(string path) {
			return Serializer<UNIT>.Deserialize(path);
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class UNITHOSTGROUP {
		
		private REF[] rEFField;
		
		private string idField;
		
		[System.Xml.Serialization.XmlElementAttribute("REF")]
		public REF[] REF {
			get {
				return this.rEFField;
			}
			set {
				this.rEFField = value;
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
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class UNITSCHEDULE {
		
		private UNITSCHEDULETIME[] tIMEField;
		
		private REF[] tARGETField;
		
		private REF[] rEFField;
		
		private string idField;
		
		[System.Xml.Serialization.XmlElementAttribute("TIME")]
		public UNITSCHEDULETIME[] TIME {
			get {
				return this.tIMEField;
			}
			set {
				this.tIMEField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("TARGET")]
		public REF[] TARGET {
			get {
				return this.tARGETField;
			}
			set {
				this.tARGETField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("REF")]
		public REF[] REF {
			get {
				return this.rEFField;
			}
			set {
				this.rEFField = value;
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
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class UNITSCHEDULETIME {
		
		private string yEARField;
		
		private string mONTHField;
		
		private string dAYOFMONTHField;
		
		private string dAYOFWEEKField;
		
		private string hOURField;
		
		private string mINField;
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string YEAR {
			get {
				return this.yEARField;
			}
			set {
				this.yEARField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string MONTH {
			get {
				return this.mONTHField;
			}
			set {
				this.mONTHField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string DAYOFMONTH {
			get {
				return this.dAYOFMONTHField;
			}
			set {
				this.dAYOFMONTHField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string DAYOFWEEK {
			get {
				return this.dAYOFWEEKField;
			}
			set {
				this.dAYOFWEEKField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string HOUR {
			get {
				return this.hOURField;
			}
			set {
				this.hOURField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string MIN {
			get {
				return this.mINField;
			}
			set {
				this.mINField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class UNITGROUP {
		
		private string nAMEField;
		
		private REF[] rEFField;
		
		private string idField;
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string NAME {
			get {
				return this.nAMEField;
			}
			set {
				this.nAMEField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("REF")]
		public REF[] REF {
			get {
				return this.rEFField;
			}
			set {
				this.rEFField = value;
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
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class UNITHOST {
		
		private string nAMEField;
		
		private REF[] aDMINISTRATORField;
		
		private string idField;
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string NAME {
			get {
				return this.nAMEField;
			}
			set {
				this.nAMEField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("ADMINISTRATOR")]
		public REF[] ADMINISTRATOR {
			get {
				return this.aDMINISTRATORField;
			}
			set {
				this.aDMINISTRATORField = value;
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
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class UNITUSER {
		
		private string idField;
		
		private string uidField;
		
		private string passwdField;
		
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
		public string uid {
			get {
				return this.uidField;
			}
			set {
				this.uidField = value;
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string passwd {
			get {
				return this.passwdField;
			}
			set {
				this.passwdField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class UNITSERVER {
		
		private string oPERATORField;
		
		private string jOBNUMField;
		
		private string jOBTTLField;
		
		private string outputLogField;
		
		private string sTATUSROTATEField;
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string OPERATOR {
			get {
				return this.oPERATORField;
			}
			set {
				this.oPERATORField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string JOBNUM {
			get {
				return this.jOBNUMField;
			}
			set {
				this.jOBNUMField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string JOBTTL {
			get {
				return this.jOBTTLField;
			}
			set {
				this.jOBTTLField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string OutputLog {
			get {
				return this.outputLogField;
			}
			set {
				this.outputLogField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string STATUSROTATE {
			get {
				return this.sTATUSROTATEField;
			}
			set {
				this.sTATUSROTATEField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public partial class REF {
		
		private string nodeField;
		
		private string idField;
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string node {
			get {
				return this.nodeField;
			}
			set {
				this.nodeField = value;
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
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public partial class COMMAND {
		
		private PARAMETER[] pARAMETERField;
		
		private string nameField;
		
		private string classField;
		
		[System.Xml.Serialization.XmlElementAttribute("PARAMETER", IsNullable=true)]
		public PARAMETER[] PARAMETER {
			get {
				return this.pARAMETERField;
			}
			set {
				this.pARAMETERField = value;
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
		public string @class {
			get {
				return this.classField;
			}
			set {
				this.classField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public partial class PARAMETER {
		
		private string nameField;
		
		private string valueField;
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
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
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class UNITTEMPLATEEXCEPTIONCATCH {
		
		private UNITTEMPLATEEXCEPTIONCATCHHIBERNATE[] hIBERNATEField;
		
		private ROLLBACK[] rOLEBACKField;
		
		private COMMAND[] cOMMANDField;
		
		private PARAMETER[] pARAMETERField;
		
		private string classField;
		
		[System.Xml.Serialization.XmlElementAttribute("HIBERNATE")]
		public UNITTEMPLATEEXCEPTIONCATCHHIBERNATE[] HIBERNATE {
			get {
				return this.hIBERNATEField;
			}
			set {
				this.hIBERNATEField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("ROLEBACK")]
		public ROLLBACK[] ROLEBACK {
			get {
				return this.rOLEBACKField;
			}
			set {
				this.rOLEBACKField = value;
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
		
		[System.Xml.Serialization.XmlElementAttribute("PARAMETER", IsNullable=true)]
		public PARAMETER[] PARAMETER {
			get {
				return this.pARAMETERField;
			}
			set {
				this.pARAMETERField = value;
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string @class {
			get {
				return this.classField;
			}
			set {
				this.classField = value;
			}
		}
		
		/// <summary>CATCHからJobOperatorが使う例外処理を作る。wakeupは再実行までの時間(hh:mm:ss)。</summary>
		public ExceptionCatch Create() {
			ExceptionCatch ec = new ExceptionCatch();
			if (this.HIBERNATE != null) {
				ec.timeSpan = (long)System.TimeSpan.Parse(this.HIBERNATE[0].wakeup).TotalMilliseconds;
			}
			if (this.ROLEBACK != null) {
				foreach (ROLLBACK r in this.ROLEBACK) {
					ec.rollbackName.Add(r.name);
				}
			}
			if (this.COMMAND != null) {
				foreach (COMMAND c in this.COMMAND) {
					ec.commands.Add(new CommandQueueItem(c.name, c.@class, c.name));
				}
			}
			if (this.PARAMETER != null) {
				foreach (PARAMETER p in this.PARAMETER) {
					ec.context.Put(p.name, p.Value);
				}
			}
			return ec;
		}
	}
}
