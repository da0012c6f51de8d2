using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;

namespace de.dordato.util
{
    /// <summary>
    /// Manages the application's PerformanceMonitor instances. Their configurations live in
    /// PerformanceMonitorConfig.xml in the performance monitor folder; Init creates one monitor for
    /// each enabled configuration, and AddEntry records a code marker in the monitor of that name.
    /// With Enabled false nothing is created or recorded.
    /// </summary>
    /// <remarks>
    /// File format:
    /// <code>
    /// &lt;PerformanceMonitorConfig&gt;
    ///   &lt;PerformanceMonitor Name="MatrixSystem" Enabled="true" CodeMarkerActive="true"
    ///     AutoStopAfterMaxValues="false" AutoStartWithAppStart="true" CycleTime="1000"
    ///     MaxValues="100" FileDepth="3" FileType="csv"
    ///     Counters='Cpu(Processor,% Processor Time,_Total,NextValue,1.0),...' /&gt;
    /// &lt;/PerformanceMonitorConfig&gt;
    /// </code>
    /// Counters is a FunctionList: one function per counter, named by the counter id, with the
    /// arguments category, counter name, instance, value type ("NextValue" or "RawValue") and
    /// factor.
    /// </remarks>
    public class PerformanceMonitors
    {
        private const string ConfigFileName = "PerformanceMonitorConfig.xml";

        private static bool bEnabled = false;
        private static PerformanceMonitors _PerformanceMonitors = new PerformanceMonitors();

        private ISynchronizeInvoke synchronizingObject = null;
        private DirectoryInfo diDataDir = null;
        private List<PerformanceMonitor> alPerformanceMonitors = new List<PerformanceMonitor>();
        private object lockObject = new object();

        private PerformanceMonitors()
        {
        }

        public static PerformanceMonitors Instance
        {
            [DebuggerStepThrough]
            get { return _PerformanceMonitors; }
        }

        /// <summary>
        /// The performance monitor system as a whole is on or off (configuration
        /// Diagnostics/PerformanceMonitor).
        /// </summary>
        public static bool Enabled
        {
            get { return bEnabled; }
            set { bEnabled = value; }
        }

        #region Monitors

        /// <summary>
        /// Creates the monitors of the enabled configurations read from diDataDir; their cyclic
        /// samples run on synchronizingObject's thread and their reports go below diDataDir.
        /// Monitors of an earlier Init are stopped and dropped first.
        /// </summary>
        public void Init(ISynchronizeInvoke synchronizingObject, DirectoryInfo diDataDir)
        {
            Stop("");
            lock (lockObject)
            {
                this.synchronizingObject = synchronizingObject;
                this.diDataDir = diDataDir;
                alPerformanceMonitors.Clear();
                if (!Enabled || diDataDir == null)
                {
                    return;
                }
                foreach (PerformanceMonitorConfig config in ReadFromFile())
                {
                    if (config.Enabled)
                    {
                        alPerformanceMonitors.Add(new PerformanceMonitor(synchronizingObject, diDataDir, config));
                    }
                }
            }
        }

        /// <summary>
        /// Init again with the same object and folder, e.g. after the configuration was saved.
        /// </summary>
        public void ReInit()
        {
            Init(synchronizingObject, diDataDir);
        }

        /// <summary>
        /// Records sComment in the running monitor named sName; otherwise does nothing.
        /// </summary>
        public void AddEntry(string sName, string sComment)
        {
            if (!Enabled)
            {
                return;
            }
            foreach (PerformanceMonitor pm in PerformanceMonitorList)
            {
                if (pm.PerformanceMonitorConfig.Name == sName)
                {
                    pm.AddEntry(sComment);
                }
            }
        }

        /// <summary>
        /// Stops (and so saves) the monitor named sName; "" stops all of them.
        /// </summary>
        public void Stop(string sName)
        {
            foreach (PerformanceMonitor pm in PerformanceMonitorList)
            {
                if (sName == "" || pm.PerformanceMonitorConfig.Name == sName)
                {
                    pm.Stop();
                }
            }
        }

        /// <summary>
        /// A copy of the current monitors.
        /// </summary>
        public PerformanceMonitor[] PerformanceMonitorList
        {
            get
            {
                lock (lockObject)
                {
                    return alPerformanceMonitors.ToArray();
                }
            }
        }

        #endregion

        #region Configuration file

        /// <summary>
        /// The configurations stored in the folder given to Init; none when there is no folder or
        /// no file. Every configuration has a (possibly empty) Counters list.
        /// </summary>
        public PerformanceMonitorConfig[] ReadFromFile()
        {
            List<PerformanceMonitorConfig> alConfigs = new List<PerformanceMonitorConfig>();
            string sPath = ConfigFilePath;
            if (sPath == null || !File.Exists(sPath))
            {
                return alConfigs.ToArray();
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(sPath);
            foreach (XmlNode xn in doc.DocumentElement.ChildNodes)
            {
                XmlElement xe = xn as XmlElement;
                if (xe == null || xe.Name != "PerformanceMonitor")
                {
                    continue;
                }
                PerformanceMonitorConfig config = new PerformanceMonitorConfig(xe.GetAttribute("Name"));
                config.Enabled = GetBool(xe, "Enabled", config.Enabled);
                config.CodeMarkerActive = GetBool(xe, "CodeMarkerActive", config.CodeMarkerActive);
                config.AutoStopAfterMaxValues = GetBool(xe, "AutoStopAfterMaxValues", config.AutoStopAfterMaxValues);
                config.AutoStartWithAppStart = GetBool(xe, "AutoStartWithAppStart", config.AutoStartWithAppStart);
                config.CycleTime = GetInt(xe, "CycleTime", config.CycleTime);
                config.MaxValues = GetInt(xe, "MaxValues", config.MaxValues);
                config.FileDepth = GetInt(xe, "FileDepth", config.FileDepth);
                config.FileType = xe.HasAttribute("FileType") ? xe.GetAttribute("FileType") : config.FileType;
                config.Counters = FunctionList.FromString(xe.GetAttribute("Counters"));
                alConfigs.Add(config);
            }
            return alConfigs.ToArray();
        }

        /// <summary>
        /// Replaces the stored configurations; the running monitors keep theirs until ReInit.
        /// </summary>
        public void SaveToFile(PerformanceMonitorConfig[] configs)
        {
            string sPath = ConfigFilePath;
            if (sPath == null)
            {
                throw new ApplicationException("The performance monitor folder is not set.");
            }

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement xeRoot = doc.CreateElement("PerformanceMonitorConfig");
            doc.AppendChild(xeRoot);
            foreach (PerformanceMonitorConfig config in configs)
            {
                XmlElement xe = doc.CreateElement("PerformanceMonitor");
                xe.SetAttribute("Name", config.Name);
                xe.SetAttribute("Enabled", config.Enabled ? "true" : "false");
                xe.SetAttribute("CodeMarkerActive", config.CodeMarkerActive ? "true" : "false");
                xe.SetAttribute("AutoStopAfterMaxValues", config.AutoStopAfterMaxValues ? "true" : "false");
                xe.SetAttribute("AutoStartWithAppStart", config.AutoStartWithAppStart ? "true" : "false");
                xe.SetAttribute("CycleTime", config.CycleTime.ToString(CultureInfo.InvariantCulture));
                xe.SetAttribute("MaxValues", config.MaxValues.ToString(CultureInfo.InvariantCulture));
                xe.SetAttribute("FileDepth", config.FileDepth.ToString(CultureInfo.InvariantCulture));
                xe.SetAttribute("FileType", config.FileType);
                xe.SetAttribute("Counters", config.Counters == null ? "" : config.Counters.ToString());
                xeRoot.AppendChild(xe);
            }
            if (!diDataDir.Exists)
            {
                diDataDir.Create();
                diDataDir.Refresh();
            }
            doc.Save(sPath);
        }

        private string ConfigFilePath
        {
            get { return diDataDir == null ? null : Path.Combine(diDataDir.FullName, ConfigFileName); }
        }

        private static bool GetBool(XmlElement xe, string sName, bool bDefault)
        {
            return xe.HasAttribute(sName) ? xe.GetAttribute(sName) == "true" : bDefault;
        }

        private static int GetInt(XmlElement xe, string sName, int nDefault)
        {
            int nValue;
            if (xe.HasAttribute(sName) && int.TryParse(xe.GetAttribute(sName), NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue))
            {
                return nValue;
            }
            return nDefault;
        }

        #endregion

        #region Counter look-ups

        /// <summary>
        /// The category of that name, or null when it does not exist or cannot be read here.
        /// </summary>
        public static PerformanceCounterCategory GetPerformanceCounterCategory(string sCategoryName)
        {
            try
            {
                if (PerformanceCounterCategory.Exists(sCategoryName))
                {
                    return new PerformanceCounterCategory(sCategoryName);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// All categories of this machine; none when they cannot be read.
        /// </summary>
        public static PerformanceCounterCategory[] GetAllPerformanceCounterCategories()
        {
            try
            {
                return PerformanceCounterCategory.GetCategories();
            }
            catch (Exception)
            {
                return new PerformanceCounterCategory[0];
            }
        }

        /// <summary>
        /// The counters of every instance of the category (a name comes once per instance); none
        /// when the category cannot be read.
        /// </summary>
        public static PerformanceCounter[] GetAllPerformanceCounter(string sCategoryName)
        {
            List<PerformanceCounter> alCounters = new List<PerformanceCounter>();
            PerformanceCounterCategory pcc = GetPerformanceCounterCategory(sCategoryName);
            if (pcc != null)
            {
                try
                {
                    string[] saInstances = pcc.GetInstanceNames();
                    if (saInstances.Length == 0)
                    {
                        alCounters.AddRange(pcc.GetCounters());
                    }
                    else
                    {
                        foreach (string sInstance in saInstances)
                        {
                            alCounters.AddRange(pcc.GetCounters(sInstance));
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return alCounters.ToArray();
        }

        /// <summary>
        /// The first counter of that name in the category, or null.
        /// </summary>
        public static PerformanceCounter GetPerformanceCounter(string sCategoryName, string sCounterName)
        {
            foreach (PerformanceCounter pc in GetAllPerformanceCounter(sCategoryName))
            {
                if (pc.CounterName == sCounterName)
                {
                    return pc;
                }
            }
            return null;
        }

        #endregion
    }
}
