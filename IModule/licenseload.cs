using System;
using IModule;

using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Schema;

namespace IModule {
	/// <summary>
	/// Description of licneseload.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd",  "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class licenseClass {
		
		private int maxField;
		
		private System.DateTime expireField;
		
		private string nameField;
		
		private string descriptionField;
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public int max {
			get {
				return this.maxField;
			}
			set {
				this.maxField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public System.DateTime expire {
			get {
				return this.expireField;
			}
			set {
				this.expireField = value;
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
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string description {
			get {
				return this.descriptionField;
			}
			set {
				this.descriptionField = value;
			}
		}
	}
}
