// Stand-in for the PVI services library (BR.AN.PviServices): the simulated PLC behind it, in
// place of the PVI manager, the PVI line and a real controller. It loads stubs/SimPlc.txt (found
// through the environment variable SIMPLC_FILE, else SimPlc.txt beside the program), keeps the
// values in memory (one PLC per process, shared by all Cpu objects), answers requests on its own
// thread and runs a 100 ms cycle that advances the variables with a step and refreshes the
// connected variables (ValueChanged when the PLC value changed).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace BR.AN.PviServices
{
    /// <summary> One variable (or struct member) of the PLC file. </summary>
    internal sealed class PlcVariable
    {
        public string Task;
        public string Name;
        public DataType Type;
        public object[] Items;
        public double Step;
    }

    /// <summary> A connected Variable's place on the PLC: a whole variable (Index -1) or one array element. </summary>
    internal sealed class PlcBinding
    {
        public PlcVariable Variable;
        public int Index;

        public int Length
        {
            get { return Index < 0 ? Variable.Items.Length : 1; }
        }
    }

    internal static class SimPlc
    {
        // error codes of the stand-in (ErrorCode of the object that raised Error)
        internal const int ErrorObjectNotFound = 4808;
        internal const int ErrorNotConnected = 4809;
        internal const int ErrorNoAccess = 4810;
        internal const int ErrorNoDevice = 11019;
        internal const int ErrorNoPlc = 11020;

        internal const int CycleTime = 100;

        private static readonly object sync = new object();
        private static readonly Queue<System.Action> requests = new Queue<System.Action>();
        private static readonly AutoResetEvent requestSignal = new AutoResetEvent(false);
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static Thread thread = null;

        private static bool loaded = false;
        private static string loadError = null;
        private static readonly Dictionary<string, PlcVariable> variables = new Dictionary<string, PlcVariable>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> tasks = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Regex regexElement = new Regex(@"^(.+)\[(\d+)\]$");

        /// <summary> Queues a request; the PLC thread answers it. </summary>
        internal static void Request(System.Action request)
        {
            lock (requests)
            {
                requests.Enqueue(request);
                if (thread == null)
                {
                    thread = new Thread(Run);
                    thread.Name = "SimPlc";
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            requestSignal.Set();
        }

        private static void Run()
        {
            long nextCycle = clock.ElapsedMilliseconds + CycleTime;
            while (true)
            {
                long wait = nextCycle - clock.ElapsedMilliseconds;
                if (wait > 0)
                    requestSignal.WaitOne((int)wait);

                while (true)
                {
                    System.Action request = null;
                    lock (requests)
                    {
                        if (requests.Count > 0)
                            request = requests.Dequeue();
                    }
                    if (request == null)
                        break;
                    Execute(request);
                }

                long now = clock.ElapsedMilliseconds;
                if (now >= nextCycle)
                {
                    Execute(Cycle);
                    Execute(() => Refresh(now));
                    nextCycle += CycleTime;
                    if (nextCycle <= now)
                        nextCycle = now + CycleTime;
                }
            }
        }

        private static void Execute(System.Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("BR.AN.PviServices (simulated PLC): " + exception);
            }
        }

        /// <summary> The PLC file: SIMPLC_FILE, else SimPlc.txt beside the program. </summary>
        internal static string FilePath
        {
            get
            {
                string sFile = Environment.GetEnvironmentVariable("SIMPLC_FILE");
                if (string.IsNullOrEmpty(sFile))
                    sFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimPlc.txt");
                return sFile;
            }
        }

        /// <summary> Is the PLC there (its file loaded)? </summary>
        internal static bool IsReachable(out int nError, out string sError)
        {
            lock (sync)
            {
                Load();
                nError = loadError == null ? 0 : ErrorNoPlc;
                sError = loadError ?? "";
                return loadError == null;
            }
        }

        internal static bool TaskExists(string sTask)
        {
            lock (sync)
            {
                Load();
                return sTask != null && tasks.Contains(sTask);
            }
        }

        /// <summary>
        /// Finds a variable of a task ("-" for a global variable) by its PLC name: a variable, a
        /// struct member "s.m", or one element "a[2]" of an array. Null if there is none.
        /// </summary>
        internal static PlcBinding Resolve(string sTask, string sAddress)
        {
            if (sAddress == null)
                return null;
            string sName = sAddress.Replace(" ", "");
            lock (sync)
            {
                Load();
                PlcVariable plcVariable;
                if (variables.TryGetValue(sTask + "|" + sName, out plcVariable))
                    return new PlcBinding { Variable = plcVariable, Index = -1 };

                Match match = regexElement.Match(sName);
                int nIndex;
                if (match.Success
                    && variables.TryGetValue(sTask + "|" + match.Groups[1].Value, out plcVariable)
                    && int.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out nIndex)
                    && nIndex < plcVariable.Items.Length)
                {
                    return new PlcBinding { Variable = plcVariable, Index = nIndex };
                }
            }
            return null;
        }

        internal static object[] Read(PlcBinding binding)
        {
            lock (sync)
            {
                if (binding.Index < 0)
                    return (object[])binding.Variable.Items.Clone();
                return new object[] { binding.Variable.Items[binding.Index] };
            }
        }

        /// <summary> Writes the items, converted to the PLC type; returns what the PLC holds now. </summary>
        internal static object[] Write(PlcBinding binding, object[] items)
        {
            lock (sync)
            {
                PlcVariable plcVariable = binding.Variable;
                int nCount = Math.Min(items.Length, binding.Length);
                for (int i = 0; i < nCount; i++)
                {
                    int nIndex = binding.Index < 0 ? i : binding.Index;
                    plcVariable.Items[nIndex] = PlcConvert.To(plcVariable.Type, items[i]);
                }
                return Read(binding);
            }
        }

        /// <summary> One PLC cycle: the variables with a step advance, unless forced. </summary>
        private static void Cycle()
        {
            lock (sync)
            {
                foreach (PlcVariable plcVariable in variables.Values)
                {
                    if (plcVariable.Step == 0 || IsForced(plcVariable))
                        continue;
                    for (int i = 0; i < plcVariable.Items.Length; i++)
                        plcVariable.Items[i] = PlcConvert.Advance(plcVariable.Type, plcVariable.Items[i], plcVariable.Step);
                }
            }
        }

        /// <summary>
        /// A variable is forced while its force flag &lt;name&gt;_BuRForce (a BOOL of the same task) is
        /// TRUE: the PLC program then leaves it alone and it keeps the value a client writes.
        /// </summary>
        private static bool IsForced(PlcVariable plcVariable)
        {
            PlcVariable force;
            return variables.TryGetValue(plcVariable.Task + "|" + plcVariable.Name + "_BuRForce", out force)
                && PlcConvert.ToBool(force.Items[0]);
        }

        /// <summary> Lets every connected variable of every service compare its value with the PLC. </summary>
        private static void Refresh(long nNow)
        {
            foreach (Service service in ServiceCollection.Services.Items.Values)
            {
                Refresh(service.Variables, nNow);
                foreach (Cpu cpu in service.Cpus.Items.Values)
                {
                    Refresh(cpu.Variables, nNow);
                    foreach (Task task in cpu.Tasks.Values)
                        Refresh(task.Variables, nNow);
                }
            }
        }

        private static void Refresh(VariableCollection variableCollection, long nNow)
        {
            foreach (Variable variable in variableCollection.Values)
                variable.Refresh(nNow);
        }

        /// <summary> Loads the PLC file once (called under the lock). </summary>
        private static void Load()
        {
            if (loaded)
                return;
            loaded = true;

            string sFile = FilePath;
            if (!File.Exists(sFile))
            {
                loadError = "Simulated PLC file not found: " + sFile;
                return;
            }

            int nLine = 0;
            foreach (string sRawLine in File.ReadAllLines(sFile))
            {
                nLine++;
                string sLine = sRawLine.Trim();
                if (sLine.Length == 0 || sLine.StartsWith("#"))
                    continue;
                try
                {
                    PlcVariable plcVariable = ParseLine(sLine);
                    variables[plcVariable.Task + "|" + plcVariable.Name] = plcVariable;
                    if (plcVariable.Task != "-")
                        tasks.Add(plcVariable.Task);
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine("BR.AN.PviServices: " + sFile + " line " + nLine + " ignored: " + exception.Message);
                }
            }
        }

        /// <summary> &lt;task&gt; &lt;name&gt; &lt;type&gt; &lt;count&gt; &lt;values ';'-separated&gt; [&lt;step&gt;] </summary>
        private static PlcVariable ParseLine(string sLine)
        {
            string[] saFields = sLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (saFields.Length < 5 || saFields.Length > 6)
                throw new FormatException("expected <task> <name> <type> <count> <values> [<step>]");

            PlcVariable plcVariable = new PlcVariable();
            plcVariable.Task = saFields[0];
            plcVariable.Name = saFields[1];
            plcVariable.Type = PlcConvert.ParseType(saFields[2]);
            int nCount = int.Parse(saFields[3], CultureInfo.InvariantCulture);
            if (nCount < 1)
                throw new FormatException("count must be at least 1");
            string[] saValues = saFields[4].Split(';');
            plcVariable.Items = new object[nCount];
            for (int i = 0; i < nCount; i++)
                plcVariable.Items[i] = PlcConvert.To(plcVariable.Type, i < saValues.Length ? saValues[i] : null);
            if (saFields.Length == 6)
                plcVariable.Step = double.Parse(saFields[5], NumberStyles.Float, CultureInfo.InvariantCulture);
            return plcVariable;
        }
    }

    /// <summary> Conversions of values to the PLC data types. </summary>
    internal static class PlcConvert
    {
        internal static DataType ParseType(string sType)
        {
            switch (sType.ToUpperInvariant())
            {
                case "BOOL": return DataType.Bool;
                case "SINT": return DataType.SInt;
                case "USINT": return DataType.USInt;
                case "INT": return DataType.Int;
                case "UINT": return DataType.UInt;
                case "DINT": return DataType.DInt;
                case "UDINT": return DataType.UDInt;
                case "REAL": return DataType.Real;
                case "STRING": return DataType.String;
            }
            throw new FormatException("unknown type " + sType);
        }

        /// <summary> The value as the PLC type holds it (integers wrap like on the PLC). </summary>
        internal static object To(DataType type, object value)
        {
            switch (type)
            {
                case DataType.Bool: return ToBool(value);
                case DataType.SInt: return unchecked((sbyte)ToInt64(value));
                case DataType.USInt:
                case DataType.Byte: return unchecked((byte)ToInt64(value));
                case DataType.Int: return unchecked((short)ToInt64(value));
                case DataType.UInt: return unchecked((ushort)ToInt64(value));
                case DataType.DInt: return unchecked((int)ToInt64(value));
                case DataType.UDInt: return unchecked((uint)ToInt64(value));
                case DataType.Real: return ToSingle(value);
                case DataType.String: return ToText(value);
            }
            return value;
        }

        internal static object Advance(DataType type, object value, double step)
        {
            switch (type)
            {
                case DataType.Bool: return !ToBool(value);
                case DataType.Real: return (float)(ToSingle(value) + step);
                case DataType.String: return value;
            }
            return To(type, ToInt64(value) + step);
        }

        internal static long ToInt64(object value)
        {
            if (value == null)
                return 0;
            if (value is bool)
                return (bool)value ? 1 : 0;
            if (value is float || value is double)
                return (long)Math.Round(Convert.ToDouble(value), MidpointRounding.AwayFromZero);
            string sValue = value as string;
            if (sValue != null)
            {
                if (sValue.Trim().Length == 0)
                    return 0;
                long nValue;
                if (long.TryParse(sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue))
                    return nValue;
                return (long)Math.Round(double.Parse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture), MidpointRounding.AwayFromZero);
            }
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        internal static float ToSingle(object value)
        {
            if (value == null)
                return 0f;
            if (value is bool)
                return (bool)value ? 1f : 0f;
            string sValue = value as string;
            if (sValue != null)
                return sValue.Trim().Length == 0 ? 0f : float.Parse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture);
            return Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }

        internal static bool ToBool(object value)
        {
            if (value == null)
                return false;
            if (value is bool)
                return (bool)value;
            string sValue = value as string;
            if (sValue != null)
            {
                sValue = sValue.Trim();
                if (sValue.Equals("true", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (sValue.Equals("false", StringComparison.OrdinalIgnoreCase) || sValue.Length == 0)
                    return false;
            }
            return ToInt64(value) != 0;
        }

        internal static string ToText(object value)
        {
            if (value == null)
                return "";
            if (value is bool)
                return (bool)value ? "1" : "0";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
