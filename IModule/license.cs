using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace IModule
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class license
    {

        private licenseClass[] itemsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("class", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public licenseClass[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }
        public Dictionary<string, DateTime> GetExpire()
        {
            var rc = new Dictionary<string, DateTime>();
            foreach (licenseClass lc in Items)
            {
                rc.Add(lc.name, lc.expire);
            }
            return rc;
        }
        public Dictionary<string, int> GetMax()
        {
            var rc = new Dictionary<string, int>();
            foreach (licenseClass lc in Items)
            {
                rc.Add(lc.name, lc.max);
            }
            return rc;
        }
    }

}
