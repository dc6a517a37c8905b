// Stand-in for WMI (System.Management; Mono's throws NotImplementedException): the members that
// the snap-in calls. A query, SELECT * | p1, p2 FROM Class [WHERE p = 'text' | number [AND ...]],
// is evaluated against the repository folder named by the WMI_REPOSITORY environment setting:
// COMPUTER/NAMESPACE/Class.csv, a header row of property names and one instance a row. A path
// without \\COMPUTER is this machine, folder "localhost". Connecting to a computer that has no
// folder throws COMException, as an unreachable host does.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementScope
    {
        private readonly string computer;
        internal readonly string folder;

        public ManagementScope(string path)
        {
            Match scope = Regex.Match(path, @"^(?:\\\\([^\\]+)\\)?(.*)$");
            computer = Path.Combine(Environment.GetEnvironmentVariable("WMI_REPOSITORY") ?? "",
                scope.Groups[1].Success ? scope.Groups[1].Value : "localhost");
            folder = Path.Combine(computer, scope.Groups[2].Value.Replace('\\', '/'));
        }

        public void Connect()
        {
            if (!Directory.Exists(computer))
                throw new COMException("The RPC server is unavailable.", unchecked((int) 0x800706BA));
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            // An unknown property name throws KeyNotFoundException here. System.Management throws
            // ManagementException (not found) instead.
            get { return properties[propertyName]; }
        }

        public object GetPropertyValue(string propertyName)
        {
            return properties[propertyName];
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementObjectSearcher
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectSearcher(string scope, string queryString)
            : this(new ManagementScope(scope), new ObjectQuery(queryString))
        {
        }

        public ManagementObjectCollection Get()
        {
            scope.Connect();
            Match select = Regex.Match(query.QueryString, @"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase);
            string[] lines = File.ReadAllLines(Directory.GetFiles(scope.folder, "*.csv").Single(file =>
                string.Equals(Path.GetFileNameWithoutExtension(file), select.Groups[2].Value, StringComparison.OrdinalIgnoreCase)));
            string[] header = lines[0].Split(',');
            Match[] conditions = select.Groups[3].Success
                ? Regex.Split(select.Groups[3].Value, @"\s+AND\s+", RegexOptions.IgnoreCase)
                    .Select(c => Regex.Match(c, @"^(\w+)\s*=\s*(?:'([^']*)'|(\S+))$")).ToArray()
                : new Match[0];
            string[] selected = select.Groups[1].Value.Trim() == "*" ? header : select.Groups[1].Value.Split(',').Select(p => p.Trim()).ToArray();

            ManagementObjectCollection instances = new ManagementObjectCollection();
            foreach (string line in lines.Skip(1).Where(l => l.Trim() != ""))
            {
                string[] fields = line.Split(',');
                Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < header.Length; i++)
                    values[header[i]] = fields[i];
                if (conditions.All(c => c.Groups[2].Success
                        ? string.Equals((string) values[c.Groups[1].Value], c.Groups[2].Value, StringComparison.OrdinalIgnoreCase)
                        : double.Parse((string) values[c.Groups[1].Value], CultureInfo.InvariantCulture) == double.Parse(c.Groups[3].Value, CultureInfo.InvariantCulture)))
                    instances.Add(new ManagementObject(selected.ToDictionary(p => p, p => values[p], StringComparer.OrdinalIgnoreCase)));
            }
            return instances;
        }
    }
}
