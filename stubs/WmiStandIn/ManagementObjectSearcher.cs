// Stand-in for System.Management (WMI), serving this machine as the target PC: Mono's System.Management
// is not implemented and the managed PCs are not here. WQL queries, answered by TargetPc when enumerated.
using System;
using System.Collections;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(query.QueryString);
        }
    }

    /// <summary>The result of a query, run each time it is enumerated.</summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly string wql;

        internal ManagementObjectCollection(string wql)
        {
            this.wql = wql;
        }

        public IEnumerator GetEnumerator()
        {
            return TargetPc.Query(wql).GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
