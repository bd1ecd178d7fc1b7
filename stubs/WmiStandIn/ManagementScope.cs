// Stand-in for System.Management (WMI), serving this machine as the target PC: Mono's System.Management
// is not implemented and the managed PCs are not here. Scope, credentials, paths and queries are only carried:
// whatever host and namespace a scope names, this machine answers.
using System;

namespace System.Management
{
    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>\\host\root\namespace: whichever it names, this machine answers.</summary>
    public class ManagementScope
    {
        public ManagementScope(string path, ConnectionOptions options)
        {
        }
    }

    /// <summary>A relative object path: Class, or Class.Key='value' (value escaped with backslashes).</summary>
    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            int dot = path.IndexOf('.');
            ClassName = dot < 0 ? path : path.Substring(0, dot);
            if (dot < 0)
                return;
            int equals = path.IndexOf('=', dot);
            if (equals < 0)
                return;
            KeyName = path.Substring(dot + 1, equals - dot - 1).Trim();
            string value = path.Substring(equals + 1).Trim();
            if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
                value = Wql.Unescape(value.Substring(1, value.Length - 2));
            KeyValue = value;
        }

        internal string ClassName { get; private set; }
        internal string KeyName { get; private set; }
        internal string KeyValue { get; private set; }
    }

    /// <summary>Options of an object retrieval; the stand-in has none.</summary>
    public class ObjectGetOptions
    {
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        internal string QueryString { get; private set; }
    }
}
