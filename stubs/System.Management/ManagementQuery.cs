// Stand-in for WMI (System.Management), which Mono does not implement: scopes, queries and the
// searcher. It understands the WQL the callers send, "SELECT * FROM Class [WHERE p = v
// [AND ...]]", and answers it from this machine (namespace root\cimv2 only). A scope on another
// computer cannot be reached from here: Connect fails as WMI does for an unreachable server.
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    public enum AuthenticationLevel
    {
        PacketPrivacy = 6
    }

    public enum ImpersonationLevel
    {
        Impersonate = 3
    }

    public class ConnectionOptions
    {
        public AuthenticationLevel Authentication { get; set; }
        public ImpersonationLevel Impersonation { get; set; }
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        // HRESULT of "The RPC server is unavailable."
        private const int RpcServerUnavailable = unchecked((int)0x800706BA);

        private readonly string server;
        private readonly string namespacePath;

        /// <summary> root\cimv2 on this machine. </summary>
        public ManagementScope() : this(@"\\.\root\cimv2", null)
        {
        }

        /// <summary> A namespace path, "\\server\root\cimv2" or "root\cimv2". </summary>
        public ManagementScope(string path, ConnectionOptions options)
        {
            // The options are neither stored nor read, so authentication, impersonation and
            // privileges have no effect here, while System.Management applies them when it
            // connects.
            string sPath = path ?? "";
            if (sPath.StartsWith(@"\\") || sPath.StartsWith("//"))
            {
                sPath = sPath.Substring(2);
                int nSlash = sPath.IndexOfAny(new char[] { '\\', '/' });
                server = nSlash < 0 ? sPath : sPath.Substring(0, nSlash);
                sPath = nSlash < 0 ? "" : sPath.Substring(nSlash + 1);
            }
            else
            {
                server = ".";
            }
            namespacePath = sPath.Replace('/', '\\').Trim('\\');
        }

        public void Connect()
        {
            if (!IsLocal(server))
                throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", RpcServerUnavailable);
            if (!string.Equals(namespacePath, @"root\cimv2", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("Invalid namespace ");
        }

        private static bool IsLocal(string sServer)
        {
            return sServer == "." || sServer.Length == 0
                || string.Equals(sServer, "localhost", StringComparison.OrdinalIgnoreCase)
                || sServer == "127.0.0.1" || sServer == "::1"
                || string.Equals(sServer, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class ObjectQuery
    {
        private readonly string queryString;

        public ObjectQuery(string query)
        {
            queryString = query;
        }

        internal virtual string QueryText
        {
            get { return queryString; }
        }
    }

    public class SelectQuery : ObjectQuery
    {
        /// <summary> A WQL select query, or just a class name (all its instances). </summary>
        public SelectQuery(string queryOrClassName) : base(queryOrClassName)
        {
        }

        internal override string QueryText
        {
            get
            {
                string sQuery = base.QueryText.Trim();
                if (!sQuery.StartsWith("select", StringComparison.OrdinalIgnoreCase))
                    sQuery = "SELECT * FROM " + sQuery;
                return sQuery;
            }
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex regexSelect = new Regex(
            @"^\s*select\s+(?<props>.+?)\s+from\s+(?<class>\w+)(?:\s+where\s+(?<where>.+?))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex regexCondition = new Regex(
            @"^\s*(?<prop>\w+)\s*(?<op>=|<>|!=)\s*(?:'(?<value>[^']*)'|""(?<value>[^""]*)""|(?<value>\S+))\s*$",
            RegexOptions.Singleline);
        private static readonly Regex regexAnd = new Regex(@"\s+and\s+", RegexOptions.IgnoreCase);

        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        /// <summary> A WQL query on root\cimv2 of this machine. </summary>
        public ManagementObjectSearcher(string queryString) : this(new ManagementScope(), new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            scope.Connect();

            Match match = regexSelect.Match(query.QueryText ?? "");
            if (!match.Success)
                throw new ManagementException("Invalid query ");

            List<WmiInstance> instances = MachineFacts.GetInstances(match.Groups["class"].Value);
            if (instances == null)
                throw new ManagementException("Invalid class ");

            List<KeyValuePair<string, string>> conditions = new List<KeyValuePair<string, string>>();
            List<bool> negations = new List<bool>();
            if (match.Groups["where"].Success)
            {
                // Only conditions joined by AND with =, <> or != are understood; OR, LIKE, <, >,
                // parentheses and IS NULL, which WQL allows, fail here with ManagementException
                // "Invalid query", as do ASSOCIATORS OF and REFERENCES OF queries.
                foreach (string sCondition in regexAnd.Split(match.Groups["where"].Value))
                {
                    Match matchCondition = regexCondition.Match(sCondition);
                    if (!matchCondition.Success)
                        throw new ManagementException("Invalid query ");
                    conditions.Add(new KeyValuePair<string, string>(matchCondition.Groups["prop"].Value, matchCondition.Groups["value"].Value));
                    negations.Add(matchCondition.Groups["op"].Value != "=");
                }
            }

            // the callers select whole objects only
            if (match.Groups["props"].Value.Trim() != "*")
                throw new NotSupportedException("The WMI stand-in answers SELECT * queries only: " + query.QueryText);

            List<WmiInstance> result = new List<WmiInstance>();
            foreach (WmiInstance instance in instances)
            {
                bool bMatches = true;
                for (int i = 0; i < conditions.Count && bMatches; i++)
                {
                    object value;
                    // An unknown property in a condition is caught only when the class has at
                    // least one instance; with none the query gives an empty collection, whereas
                    // WMI rejects it as an invalid query.
                    if (!instance.TryGet(conditions[i].Key, out value))
                        throw new ManagementException("Invalid query ");
                    string sValue = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
                    bool bEqual = string.Equals(sValue, conditions[i].Value, StringComparison.OrdinalIgnoreCase);
                    bMatches = bEqual != negations[i];
                }
                if (bMatches)
                    result.Add(instance);
            }
            return new ManagementObjectCollection(result);
        }

        public void Dispose()
        {
        }
    }
}
