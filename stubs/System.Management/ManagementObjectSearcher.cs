//
// Stand-in for Windows' WMI (System.Management), not the real library: it answers WQL
// "select ... from <Class> [where <Prop> = <value>]" from a machine folder ($STANDIN_MACHINE,
// ./machine when unset) laid out as <Class>/<instance>/<Property>, a file whose text is the
// value. Instances come in numeric order of their folder names; a missing file is a null value.
// Only the members Installer.exe calls, with the real API's types.
//
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Get matches the query, wraps each numbered instance folder as an object and keeps those
    /// whose where property equals the value, ignoring case; unlike WMI, only one equality test is
    /// understood and values are trimmed strings, not typed values.
    /// </summary>
    public class ManagementObjectSearcher
    {
        private readonly string m_Query;

        public ManagementObjectSearcher(string queryString)
        {
            m_Query = queryString;
        }

        /// <summary>
        /// The scope is ignored here, unlike WMI, which queries the namespace it names.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            m_Query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match Query = Regex.Match(m_Query, @"^\s*select\s+.+?\s+from\s+(\w+)(?:\s+where\s+(\w+)\s*=\s*'?([^']*?)'?)?\s*$", RegexOptions.IgnoreCase);
            if (!Query.Success)
            {
                throw new ArgumentException("Invalid query: " + m_Query);
            }

            string ClassFolder = Path.Combine(Environment.GetEnvironmentVariable("STANDIN_MACHINE") ?? "machine", Query.Groups[1].Value);
            string[] Instances = Directory.Exists(ClassFolder) ? Directory.GetDirectories(ClassFolder) : new string[0];

            return (new ManagementObjectCollection(Instances
                .OrderBy(Instance => long.Parse(Path.GetFileName(Instance)))
                .Select(Instance => new ManagementObject(Instance))
                .Where(Object => !Query.Groups[2].Success ||
                    string.Equals(Convert.ToString(Object[Query.Groups[2].Value]), Query.Groups[3].Value, StringComparison.OrdinalIgnoreCase))
                .ToArray()));
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly ManagementObject[] m_Objects;

        internal ManagementObjectCollection(ManagementObject[] objects)
        {
            m_Objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return (new ManagementObjectEnumerator(m_Objects));
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (GetEnumerator());
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly ManagementObject[] m_Objects;
            private int m_Position = -1;

            internal ManagementObjectEnumerator(ManagementObject[] objects)
            {
                m_Objects = objects;
            }

            public ManagementBaseObject Current
            {
                get { return (m_Objects[m_Position]); }
            }

            object IEnumerator.Current
            {
                get { return (Current); }
            }

            public bool MoveNext()
            {
                return (++m_Position < m_Objects.Length);
            }

            public void Reset()
            {
                m_Position = -1;
            }

            public void Dispose()
            {
            }
        }
    }

    public class ManagementBaseObject
    {
        private readonly string m_Folder;

        internal ManagementBaseObject(string folder)
        {
            m_Folder = folder;
        }

        public object this[string propertyName]
        {
            get
            {
                string File = Path.Combine(m_Folder, propertyName);
                // A missing property gives null here, whereas WMI throws a ManagementException.
                return (System.IO.File.Exists(File) ? System.IO.File.ReadAllText(File).Trim() : null);
            }
        }

        public PropertyDataCollection Properties
        {
            get { return (new PropertyDataCollection(this)); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string folder) : base(folder)
        {
        }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementBaseObject m_Object;

        internal PropertyDataCollection(ManagementBaseObject managementObject)
        {
            m_Object = managementObject;
        }

        public PropertyData this[string propertyName]
        {
            get { return (new PropertyData(m_Object[propertyName])); }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
