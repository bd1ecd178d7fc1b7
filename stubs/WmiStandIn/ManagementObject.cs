// Stand-in for System.Management (WMI), serving this machine as the target PC: Mono's System.Management
// is not implemented and the managed PCs are not here. WMI objects as property bags; their methods are
// carried out by TargetPc.
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                object value;
                if (!owner.Values.TryGetValue(propertyName, out value))
                    throw new ManagementException(ManagementStatus.NotFound, "Not found: property " + propertyName);
                return new PropertyData(value);
            }
        }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementBaseObject(string className)
        {
            ClassName = className;
        }

        internal string ClassName { get; private set; }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
            set { Values[propertyName] = value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        public ManagementObject(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
            : base(path.ClassName)
        {
            Path = path;
        }

        internal ManagementObject(string className)
            : base(className)
        {
        }

        internal ManagementPath Path { get; private set; }

        /// <summary>Binds the object to the instance its path names; throws NotFound where there is none.</summary>
        public void Get()
        {
            TargetPc.Get(this);
        }

        /// <summary>Calls a WMI method: in-parameters from args in order, out-parameters written back into args.</summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            return TargetPc.Invoke(this, methodName, args ?? new object[0]);
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
            : base(scope, path, options)
        {
        }

        public ManagementObject CreateInstance()
        {
            return new ManagementObject(ClassName);
        }
    }
}
