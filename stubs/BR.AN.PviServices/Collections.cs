// Stand-in for the PVI services library (BR.AN.PviServices): the keyed collections of services,
// cpus, tasks and variables. The indexer returns null for an unknown name; Keys and Values are
// copies, so callers may remove while they iterate.
using System.Collections.Generic;

namespace BR.AN.PviServices
{
    internal sealed class ItemMap<T> where T : Base
    {
        private readonly Dictionary<string, T> items = new Dictionary<string, T>();

        public T Get(string name)
        {
            T item;
            lock (items)
            {
                if (name != null && items.TryGetValue(name, out item))
                    return item;
            }
            return null;
        }

        public void Add(T item)
        {
            lock (items)
            {
                items.Add(item.Name, item);
            }
        }

        public bool Remove(string name)
        {
            lock (items)
            {
                return name != null && items.Remove(name);
            }
        }

        public void Clear()
        {
            lock (items)
            {
                items.Clear();
            }
        }

        public bool ContainsKey(string name)
        {
            lock (items)
            {
                return name != null && items.ContainsKey(name);
            }
        }

        public int Count
        {
            get { lock (items) { return items.Count; } }
        }

        public ICollection<string> Keys
        {
            get { lock (items) { return new List<string>(items.Keys); } }
        }

        public ICollection<T> Values
        {
            get { lock (items) { return new List<T>(items.Values); } }
        }
    }

    public class ServiceCollection
    {
        private static readonly ServiceCollection services = new ServiceCollection();
        internal readonly ItemMap<Service> Items = new ItemMap<Service>();

        private ServiceCollection()
        {
        }

        /// <summary> All services of the process. </summary>
        public static ServiceCollection Services
        {
            get { return services; }
        }

        public Service this[string name] { get { return Items.Get(name); } }
        public ICollection<string> Keys { get { return Items.Keys; } }
        public bool ContainsKey(string name) { return Items.ContainsKey(name); }
        public void Remove(string name) { Items.Remove(name); }
    }

    public class CpuCollection
    {
        internal readonly ItemMap<Cpu> Items = new ItemMap<Cpu>();

        internal CpuCollection()
        {
        }

        public Cpu this[string name] { get { return Items.Get(name); } }
        public ICollection<string> Keys { get { return Items.Keys; } }
        public bool ContainsKey(string name) { return Items.ContainsKey(name); }
        public void Remove(string name) { Items.Remove(name); }
    }

    public class TaskCollection
    {
        internal readonly ItemMap<Task> Items = new ItemMap<Task>();

        /// <summary> Raised for an error of any task of the collection. </summary>
        public event PviEventHandler Error;
        /// <summary> Raised when any task of the collection has connected. </summary>
        public event PviEventHandler Connected;

        internal TaskCollection()
        {
        }

        public Task this[string name] { get { return Items.Get(name); } }
        public ICollection<string> Keys { get { return Items.Keys; } }
        public ICollection<Task> Values { get { return Items.Values; } }
        public bool ContainsKey(string name) { return Items.ContainsKey(name); }
        public void Remove(string name) { Items.Remove(name); }

        internal void OnError(Task task, PviEventArgs e)
        {
            PviEventHandler handler = Error;
            if (handler != null)
                handler(task, e);
        }

        internal void OnConnected(Task task, PviEventArgs e)
        {
            PviEventHandler handler = Connected;
            if (handler != null)
                handler(task, e);
        }
    }

    public class VariableCollection
    {
        internal readonly ItemMap<Variable> Items = new ItemMap<Variable>();

        /// <summary> The events are raised for any variable of the collection, with the variable as sender. </summary>
        public event PviEventHandler Error;
        public event PviEventHandler Connected;
        public event VariableEventHandler ValueChanged;
        public event PviEventHandler ValueRead;
        public event PviEventHandler ValueWritten;
        public event PviEventHandler DataValidated;

        internal VariableCollection()
        {
        }

        public Variable this[string name] { get { return Items.Get(name); } }
        public ICollection<Variable> Values { get { return Items.Values; } }
        public int Count { get { return Items.Count; } }
        public bool ContainsKey(string name) { return Items.ContainsKey(name); }
        public void Remove(string name) { Items.Remove(name); }
        public void Clear() { Items.Clear(); }

        /// <summary> Disconnects every variable of the collection. </summary>
        public void Disconnect()
        {
            foreach (Variable variable in Items.Values)
            {
                variable.Disconnect();
            }
        }

        internal void OnError(Variable variable, PviEventArgs e) { Raise(Error, variable, e); }
        internal void OnConnected(Variable variable, PviEventArgs e) { Raise(Connected, variable, e); }
        internal void OnValueRead(Variable variable, PviEventArgs e) { Raise(ValueRead, variable, e); }
        internal void OnValueWritten(Variable variable, PviEventArgs e) { Raise(ValueWritten, variable, e); }
        internal void OnDataValidated(Variable variable, PviEventArgs e) { Raise(DataValidated, variable, e); }

        internal void OnValueChanged(Variable variable, VariableEventArgs e)
        {
            VariableEventHandler handler = ValueChanged;
            if (handler != null)
                handler(variable, e);
        }

        private static void Raise(PviEventHandler handler, Variable variable, PviEventArgs e)
        {
            if (handler != null)
                handler(variable, e);
        }
    }
}
