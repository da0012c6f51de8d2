// Stand-in for WMI (System.Management), which Mono does not implement: the objects a query
// returns, their properties and paths. The instances are built from this machine's own facts
// (MachineFacts.cs).
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary> Thrown for an unknown class, property, object or namespace. </summary>
    public class ManagementException : SystemException
    {
        internal ManagementException(string message) : base(message)
        {
        }
    }

    /// <summary> One instance of a WMI class: class name, properties in order, key properties. </summary>
    internal sealed class WmiInstance
    {
        public readonly string ClassName;
        public readonly List<KeyValuePair<string, object>> Properties = new List<KeyValuePair<string, object>>();
        public readonly List<string> Keys = new List<string>();

        public WmiInstance(string className)
        {
            ClassName = className;
        }

        public WmiInstance Key(string name, object value)
        {
            Keys.Add(name);
            return Set(name, value);
        }

        public WmiInstance Set(string name, object value)
        {
            Properties.Add(new KeyValuePair<string, object>(name, value));
            return this;
        }

        public bool TryGet(string name, out object value)
        {
            foreach (KeyValuePair<string, object> property in Properties)
            {
                // WMI property names are not case-sensitive
                if (string.Equals(property.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    value = property.Value;
                    return true;
                }
            }
            value = null;
            return false;
        }

        /// <summary> Class.Key="value",... (Class=@ for a class with one instance and no key). </summary>
        public string RelativePath
        {
            get
            {
                if (Keys.Count == 0)
                    return ClassName + "=@";
                List<string> parts = new List<string>();
                foreach (string key in Keys)
                {
                    object value;
                    TryGet(key, out value);
                    string text = value is string || value == null
                        ? "\"" + ((string)value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""
                        : Convert.ToString(value, Globalization.CultureInfo.InvariantCulture);
                    parts.Add(key + "=" + text);
                }
                return ClassName + "." + string.Join(",", parts.ToArray());
            }
        }

        /// <summary> \\MACHINE\root\cimv2:Class.Key="value" </summary>
        public string Path
        {
            get { return @"\\" + Environment.MachineName + @"\root\cimv2:" + RelativePath; }
        }
    }

    public class ManagementBaseObject
    {
        private WmiInstance instance;

        internal ManagementBaseObject(WmiInstance instance)
        {
            this.instance = instance;
        }

        /// <summary> The instance; a ManagementObject made from a path binds on first use. </summary>
        internal virtual WmiInstance Instance
        {
            get { return instance; }
            set { instance = value; }
        }

        /// <summary> A property's value; ManagementException "Not found" for an unknown property. </summary>
        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        public object GetPropertyValue(string propertyName)
        {
            object value;
            if (!Instance.TryGet(propertyName, out value))
                throw new ManagementException("Not found ");
            return value;
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(Instance); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly string path;

        /// <summary> The object at a WMI path, as the queries give it (e.g. in Antecedent and Dependent). </summary>
        public ManagementObject(string path) : base(null)
        {
            this.path = path;
        }

        internal ManagementObject(WmiInstance instance) : base(instance)
        {
            this.path = instance.Path;
        }

        internal override WmiInstance Instance
        {
            get
            {
                if (base.Instance == null)
                    base.Instance = MachineFacts.Bind(path);
                return base.Instance;
            }
        }

        /// <summary> The object's path. </summary>
        public override string ToString()
        {
            return path;
        }
    }

    public class ManagementClass
    {
        private readonly string className;

        /// <summary> A class given by name or path, e.g. "Win32_DiskDrive". </summary>
        public ManagementClass(string path)
        {
            int nColon = path.LastIndexOf(':');
            // Everything up to the last colon is dropped, so a server or namespace given in the
            // path is ignored and the class is looked up on this machine; System.Management's
            // ManagementClass would connect to the server and namespace that the path names.
            className = (nColon >= 0 ? path.Substring(nColon + 1) : path).Trim();
        }

        public ManagementObjectCollection GetInstances()
        {
            List<WmiInstance> instances = MachineFacts.GetInstances(className);
            if (instances == null)
                throw new ManagementException("Not found ");
            return new ManagementObjectCollection(instances);
        }
    }

    public class PropertyData
    {
        private readonly string name;
        private readonly object value;

        internal PropertyData(string name, object value)
        {
            this.name = name;
            this.value = value;
        }

        public string Name
        {
            get { return name; }
        }

        public object Value
        {
            get { return value; }
        }
    }

    /// <summary>
    /// System.Management's PropertyDataCollection also has Count and an indexer by property name;
    /// this one can only be enumerated, in the order the properties were set on the instance.
    /// </summary>
    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> properties = new List<PropertyData>();

        internal PropertyDataCollection(WmiInstance instance)
        {
            foreach (KeyValuePair<string, object> property in instance.Properties)
                properties.Add(new PropertyData(property.Key, property.Value));
        }

        public IEnumerator GetEnumerator()
        {
            return properties.GetEnumerator();
        }
    }

    /// <summary>
    /// Unlike System.Management's collection, which also has Count and is IDisposable, this one can
    /// only be enumerated, so a using block around it does not compile.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects = new List<ManagementObject>();

        internal ManagementObjectCollection(IEnumerable<WmiInstance> instances)
        {
            foreach (WmiInstance instance in instances)
                objects.Add(new ManagementObject(instance));
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementObject> objects;
            private int index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> objects)
            {
                this.objects = objects;
            }

            public ManagementBaseObject Current
            {
                get { return objects[index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                if (index < objects.Count)
                    index++;
                return index < objects.Count;
            }

            public void Reset()
            {
                index = -1;
            }

            public void Dispose()
            {
            }
        }
    }
}
