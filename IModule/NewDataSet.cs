using System;
using System.Xml.Serialization;

namespace IModule {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class NewDataSet {
        private object[] itemsField;

        [System.Xml.Serialization.XmlElementAttribute("COMMAND", typeof(COMMAND))]
        [System.Xml.Serialization.XmlElementAttribute("PARAMETER", typeof(PARAMETER), IsNullable=true)]
        [System.Xml.Serialization.XmlElementAttribute("REF", typeof(REF))]
        [System.Xml.Serialization.XmlElementAttribute("ROLEBACK", typeof(ROLLBACK))]
        [System.Xml.Serialization.XmlElementAttribute("UNIT", typeof(UNIT))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
}
