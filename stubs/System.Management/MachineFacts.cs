// Stand-in for WMI (System.Management), which Mono does not implement: the WMI classes the
// callers query, built at each query from this machine's own facts (/etc/os-release, the kernel,
// /etc/machine-id, /proc, /sys/class/dmi, /sys/class/net, /sys/block, /proc/mounts,
// the Samba configuration for shares).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;

namespace System.Management
{
    /// <summary>
    /// Builds WMI-shaped instances from this machine's Linux facts, freshly at each query, so
    /// repeated queries can differ. GetInstances picks a builder by class name, compared without
    /// regard to case. Bind parses the class out of a WMI path and returns the instance whose
    /// RelativePath matches. The storage classes all come from one Storage pass, so disks,
    /// partitions, logical disks and their link instances refer to each other's paths.
    /// </summary>
    internal static class MachineFacts
    {
        /// <summary> The instances of a class, or null for a class this machine does not answer. </summary>
        internal static List<WmiInstance> GetInstances(string className)
        {
            switch ((className ?? "").ToLowerInvariant())
            {
                case "win32_operatingsystem": return new List<WmiInstance> { OperatingSystem() };
                case "win32_computersystem": return new List<WmiInstance> { ComputerSystem() };
                case "win32_bios": return new List<WmiInstance> { Bios() };
                case "win32_networkadapterconfiguration": return NetworkAdapterConfigurations();
                case "win32_diskdrive": return Storage().DiskDrives;
                case "win32_diskpartition": return Storage().DiskPartitions;
                case "win32_diskdrivetodiskpartition": return Storage().DiskDriveToDiskPartitions;
                case "win32_logicaldisktopartition": return Storage().LogicalDiskToPartitions;
                case "win32_logicaldisk": return Storage().LogicalDisks;
                case "win32_share": return Shares();
            }
            return null;
        }

        /// <summary> The instance at a WMI path (\\MACHINE\root\cimv2:Class.Key="value"). </summary>
        internal static WmiInstance Bind(string path)
        {
            string sPath = path ?? "";
            int nNamespaceEnd = sPath.StartsWith(@"\\") || sPath.StartsWith("root", StringComparison.OrdinalIgnoreCase) ? sPath.IndexOf(':') : -1;
            string sRelativePath = nNamespaceEnd >= 0 ? sPath.Substring(nNamespaceEnd + 1) : sPath;
            int nClassEnd = sRelativePath.IndexOfAny(new char[] { '.', '=' });
            string sClass = nClassEnd >= 0 ? sRelativePath.Substring(0, nClassEnd) : sRelativePath;
            List<WmiInstance> instances = GetInstances(sClass);
            if (instances != null)
            {
                foreach (WmiInstance instance in instances)
                {
                    if (string.Equals(instance.RelativePath, sRelativePath, StringComparison.OrdinalIgnoreCase))
                        return instance;
                }
            }
            throw new ManagementException("Not found ");
        }

        #region Operating system, computer, BIOS

        private static WmiInstance OperatingSystem()
        {
            Dictionary<string, string> osRelease = ReadKeyValueFile("/etc/os-release");
            string sCaption;
            if (!osRelease.TryGetValue("PRETTY_NAME", out sCaption))
                sCaption = Environment.OSVersion.VersionString;
            Version version = KernelVersion();
            ulong nMemTotalKb, nMemFreeKb;
            ReadMemory(out nMemTotalKb, out nMemFreeKb);

            // Reports the Linux kernel and distribution in Windows' property names: Version and
            // BuildNumber come from the kernel release, for example 6.1.0 and 0, not a Windows
            // build.
            return new WmiInstance("Win32_OperatingSystem")
                .Set("Caption", sCaption)
                .Set("Version", version.ToString(3))
                .Set("BuildNumber", version.Build.ToString(CultureInfo.InvariantCulture))
                .Set("OSArchitecture", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit")
                .Set("OSType", (ushort)36)   // CIM: LINUX
                .Set("CSDVersion", null)
                .Set("ServicePackMajorVersion", (ushort)0)
                .Set("ServicePackMinorVersion", (ushort)0)
                .Set("OSLanguage", (uint)CultureInfo.InstalledUICulture.LCID)
                .Set("Locale", CultureInfo.InstalledUICulture.LCID.ToString("x4", CultureInfo.InvariantCulture))
                .Set("SerialNumber", MachineId())
                .Set("CSName", Environment.MachineName)
                .Set("LastBootUpTime", WmiDateTime(DateTime.Now - Uptime()))
                .Set("LocalDateTime", WmiDateTime(DateTime.Now))
                .Set("NumberOfProcesses", (uint)CountProcesses())
                .Set("TotalVisibleMemorySize", nMemTotalKb)
                .Set("FreePhysicalMemory", nMemFreeKb);
        }

        private static WmiInstance ComputerSystem()
        {
            string sModel = ReadText("/sys/class/dmi/id/product_name") ?? ReadText("/sys/firmware/devicetree/base/model") ?? "";

            return new WmiInstance("Win32_ComputerSystem")
                .Key("Name", Environment.MachineName)
                .Set("Manufacturer", ReadText("/sys/class/dmi/id/sys_vendor") ?? "")
                .Set("Model", sModel);
        }

        private static WmiInstance Bios()
        {
            string sVersion = ReadText("/sys/class/dmi/id/bios_version") ?? "";
            return new WmiInstance("Win32_BIOS")
                .Key("Version", sVersion)
                .Set("SerialNumber", ReadText("/sys/class/dmi/id/product_serial") ?? "");
        }

        private static Version KernelVersion()
        {
            // "6.1.0-18-amd64": major.minor.patch of the running kernel
            string sRelease = ReadText("/proc/sys/kernel/osrelease");
            if (sRelease != null)
            {
                int nEnd = 0;
                while (nEnd < sRelease.Length && (char.IsDigit(sRelease[nEnd]) || sRelease[nEnd] == '.'))
                    nEnd++;
                string[] saParts = sRelease.Substring(0, nEnd).Trim('.').Split('.');
                if (saParts.Length >= 2)
                {
                    return new Version(int.Parse(saParts[0], CultureInfo.InvariantCulture), int.Parse(saParts[1], CultureInfo.InvariantCulture),
                        saParts.Length > 2 ? int.Parse(saParts[2], CultureInfo.InvariantCulture) : 0);
                }
            }
            Version version = Environment.OSVersion.Version;
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0));
        }

        private static string MachineId()
        {
            return ReadText("/etc/machine-id") ?? ReadText("/var/lib/dbus/machine-id") ?? ReadText("/sys/class/dmi/id/product_uuid") ?? "";
        }

        private static TimeSpan Uptime()
        {
            string sUptime = ReadText("/proc/uptime");
            double nSeconds;
            if (sUptime != null && double.TryParse(sUptime.Split(' ')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out nSeconds))
                return TimeSpan.FromSeconds(nSeconds);
            return TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue);
        }

        private static void ReadMemory(out ulong nTotalKb, out ulong nFreeKb)
        {
            nTotalKb = 0;
            nFreeKb = 0;
            if (!File.Exists("/proc/meminfo"))
                return;
            foreach (string sLine in File.ReadAllLines("/proc/meminfo"))
            {
                string[] saParts = sLine.Split(new char[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (saParts.Length < 2)
                    continue;
                if (saParts[0] == "MemTotal")
                    ulong.TryParse(saParts[1], out nTotalKb);
                else if (saParts[0] == "MemFree")
                    ulong.TryParse(saParts[1], out nFreeKb);
            }
        }

        private static int CountProcesses()
        {
            int nCount = 0;
            if (Directory.Exists("/proc"))
            {
                foreach (string sDir in Directory.GetDirectories("/proc"))
                {
                    int nPid;
                    if (int.TryParse(Path.GetFileName(sDir), out nPid))
                        nCount++;
                }
            }
            return nCount;
        }

        /// <summary> WMI's datetime text: yyyymmddHHMMSS.mmmmmmsUUU. </summary>
        private static string WmiDateTime(DateTime time)
        {
            int nOffset = (int)TimeZoneInfo.Local.GetUtcOffset(time).TotalMinutes;
            return time.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture)
                + (nOffset < 0 ? "-" : "+") + Math.Abs(nOffset).ToString("000", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Network adapters

        private static List<WmiInstance> NetworkAdapterConfigurations()
        {
            List<WmiInstance> instances = new List<WmiInstance>();
            if (!Directory.Exists("/sys/class/net"))
                return instances;

            Dictionary<string, NetworkInterface> interfaces = new Dictionary<string, NetworkInterface>();
            try
            {
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                    interfaces[networkInterface.Name] = networkInterface;
            }
            catch (Exception)
            {
                // addresses unknown: the adapters are still listed
            }

            List<string> names = new List<string>();
            foreach (string sDir in Directory.GetDirectories("/sys/class/net"))
                names.Add(Path.GetFileName(sDir));
            names.Sort(StringComparer.Ordinal);

            foreach (string sName in names)
            {
                string sDir = "/sys/class/net/" + sName;
                if (ReadText(sDir + "/type") == "772")
                    continue;   // loopback: no adapter

                uint nIndex;
                uint.TryParse(ReadText(sDir + "/ifindex"), out nIndex);
                string sMac = (ReadText(sDir + "/address") ?? "").ToUpperInvariant();
                if (sMac.Length == 0 || sMac.Replace("0", "").Replace(":", "").Length == 0)
                    sMac = null;

                List<string> addresses = new List<string>();
                NetworkInterface networkInterface;
                if (interfaces.TryGetValue(sName, out networkInterface))
                {
                    try
                    {
                        foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
                            addresses.Add(address.Address.ToString());
                    }
                    catch (Exception)
                    {
                    }
                }
                bool bUp = ReadText(sDir + "/operstate") == "up";

                // Index here is the kernel's ifindex. The Caption is built from the interface
                // name, such as "[00000002] eth0". On Windows, the Index and the text in the
                // Caption come from the Windows adapter list instead.
                instances.Add(new WmiInstance("Win32_NetworkAdapterConfiguration")
                    .Key("Index", nIndex)
                    .Set("Caption", "[" + nIndex.ToString("00000000", CultureInfo.InvariantCulture) + "] " + sName)
                    .Set("MACAddress", sMac)
                    .Set("IPEnabled", bUp && addresses.Count > 0));
            }
            return instances;
        }

        #endregion

        #region Disks, partitions, logical disks

        private sealed class StorageFacts
        {
            public readonly List<WmiInstance> DiskDrives = new List<WmiInstance>();
            public readonly List<WmiInstance> DiskPartitions = new List<WmiInstance>();
            public readonly List<WmiInstance> DiskDriveToDiskPartitions = new List<WmiInstance>();
            public readonly List<WmiInstance> LogicalDisks = new List<WmiInstance>();
            public readonly List<WmiInstance> LogicalDiskToPartitions = new List<WmiInstance>();
        }

        private sealed class Mount
        {
            public string Source;
            public string Target;
            public string FileSystem;
        }

        private static readonly string[] networkFileSystems = { "nfs", "nfs4", "cifs", "smb3", "smbfs", "fuse.sshfs", "9p" };

        private static StorageFacts Storage()
        {
            StorageFacts facts = new StorageFacts();
            List<Mount> mounts = Mounts();

            // whole disks: block devices with a device behind them (no loop, ram, zram, dm), no optical drives
            List<string> disks = new List<string>();
            if (Directory.Exists("/sys/block"))
            {
                foreach (string sDir in Directory.GetDirectories("/sys/block"))
                {
                    string sName = Path.GetFileName(sDir);
                    if (Directory.Exists(sDir + "/device") && !sName.StartsWith("sr"))
                        disks.Add(sName);
                }
            }
            disks.Sort(StringComparer.Ordinal);

            // block device name -> partition instance (a disk mounted without partitions is its own partition)
            Dictionary<string, WmiInstance> partitionsByBlock = new Dictionary<string, WmiInstance>();
            // block device name -> disk block name, for the drive type of a logical disk
            Dictionary<string, string> diskByBlock = new Dictionary<string, string>();

            for (int nDisk = 0; nDisk < disks.Count; nDisk++)
            {
                string sDisk = disks[nDisk];
                string sDir = "/sys/block/" + sDisk;
                string sSysPath = RealSysPath(sDir);
                bool bUsb = sSysPath.Contains("/usb");
                bool bRemovable = ReadText(sDir + "/removable") == "1";
                string sInterface = bUsb ? "USB" : sSysPath.Contains("/ata") ? "IDE" : "SCSI";
                string sMedia = bRemovable ? "Removable Media" : bUsb ? "External hard disk media" : "Fixed hard disk media";
                string sVendor = ReadText(sDir + "/device/vendor") ?? "";
                if (sVendor.StartsWith("0x"))
                    sVendor = "";   // a bus id (virtio), not a name
                string sCaption = (sVendor + " " + (ReadText(sDir + "/device/model") ?? "")).Trim();
                if (sCaption.Length == 0)
                    sCaption = sDisk;

                // partitions in the order of their numbers
                SortedDictionary<int, string> partitions = new SortedDictionary<int, string>();
                foreach (string sPartDir in Directory.GetDirectories(sDir))
                {
                    int nNumber;
                    if (int.TryParse(ReadText(sPartDir + "/partition"), out nNumber))
                        partitions[nNumber] = Path.GetFileName(sPartDir);
                }
                List<string> partitionBlocks = new List<string>(partitions.Values);
                if (partitionBlocks.Count == 0 && mounts.Exists(m => m.Source == "/dev/" + sDisk))
                    partitionBlocks.Add(sDisk);

                // Disk numbers follow the ordinal sort of the block device names, for example sda
                // before sdb before vda. Windows numbers its physical drives by its own disk
                // order.
                string sDeviceId = @"\\.\PHYSICALDRIVE" + nDisk.ToString(CultureInfo.InvariantCulture);
                WmiInstance disk = new WmiInstance("Win32_DiskDrive")
                    .Key("DeviceID", sDeviceId)
                    .Set("Caption", sCaption)
                    .Set("InterfaceType", sInterface)
                    .Set("MediaType", sMedia)
                    .Set("SerialNumber", DiskSerialNumber(sDisk))
                    .Set("Signature", MbrSignature(sDisk))
                    .Set("Status", "OK");
                facts.DiskDrives.Add(disk);
                diskByBlock[sDisk] = sDisk;

                for (int nPart = 0; nPart < partitionBlocks.Count; nPart++)
                {
                    string sBlock = partitionBlocks[nPart];
                    string sPartitionId = "Disk #" + nDisk.ToString(CultureInfo.InvariantCulture) + ", Partition #" + nPart.ToString(CultureInfo.InvariantCulture);
                    WmiInstance partition = new WmiInstance("Win32_DiskPartition")
                        .Key("DeviceID", sPartitionId);
                    facts.DiskPartitions.Add(partition);
                    partitionsByBlock[sBlock] = partition;
                    diskByBlock[sBlock] = sDisk;
                    facts.DiskDriveToDiskPartitions.Add(new WmiInstance("Win32_DiskDriveToDiskPartition")
                        .Key("Antecedent", disk.Path)
                        .Key("Dependent", partition.Path));
                }
            }

            // logical disks: the mounted file systems of block devices and network shares
            Dictionary<string, Mount> mountsByTarget = new Dictionary<string, Mount>();
            List<string> targets = new List<string>();
            foreach (Mount mount in mounts)
            {
                bool bNetwork = Array.IndexOf(networkFileSystems, mount.FileSystem) >= 0;
                bool bBlock = mount.Source.StartsWith("/dev/") && !mount.Source.StartsWith("/dev/loop");
                if (!(bNetwork || bBlock || mount.Target == "/") || !Directory.Exists(mount.Target))
                    continue;
                if (!mountsByTarget.ContainsKey(mount.Target))
                    targets.Add(mount.Target);
                mountsByTarget[mount.Target] = mount;   // the last mount on a target is the one seen
            }

            foreach (string sTarget in targets)
            {
                Mount mount = mountsByTarget[sTarget];
                string sBlock = mount.Source.StartsWith("/dev/") ? Path.GetFileName(mount.Source) : null;
                bool bNetwork = Array.IndexOf(networkFileSystems, mount.FileSystem) >= 0;
                string sDisk;
                uint nDriveType;
                if (bNetwork)
                    nDriveType = 4;
                else if (mount.FileSystem == "iso9660" || mount.FileSystem == "udf")
                    nDriveType = 5;
                else if (sBlock != null && diskByBlock.TryGetValue(sBlock, out sDisk)
                    && (ReadText("/sys/block/" + sDisk + "/removable") == "1" || RealSysPath("/sys/block/" + sDisk).Contains("/usb")))
                    nDriveType = 2;
                else
                    nDriveType = 3;

                // DeviceID is the mount point, such as "/" or "/mnt/data", where Windows gives a
                // drive letter such as "C:". ProviderName is the mount source as Linux writes it,
                // such as "server:/export" or "//server/share", not a UNC path with backslashes.
                WmiInstance logicalDisk = new WmiInstance("Win32_LogicalDisk")
                    .Key("DeviceID", sTarget)
                    .Set("DriveType", nDriveType)
                    .Set("ProviderName", bNetwork ? mount.Source : null);
                facts.LogicalDisks.Add(logicalDisk);

                WmiInstance partition;
                if (sBlock != null && partitionsByBlock.TryGetValue(sBlock, out partition))
                {
                    facts.LogicalDiskToPartitions.Add(new WmiInstance("Win32_LogicalDiskToPartition")
                        .Key("Antecedent", partition.Path)
                        .Key("Dependent", logicalDisk.Path));
                }
            }
            return facts;
        }

        private static List<Mount> Mounts()
        {
            List<Mount> mounts = new List<Mount>();
            if (!File.Exists("/proc/mounts"))
                return mounts;
            foreach (string sLine in File.ReadAllLines("/proc/mounts"))
            {
                string[] saFields = sLine.Split(' ');
                if (saFields.Length < 3)
                    continue;
                mounts.Add(new Mount { Source = UnescapeMountField(saFields[0]), Target = UnescapeMountField(saFields[1]), FileSystem = saFields[2] });
            }
            return mounts;
        }

        /// <summary> /proc/mounts writes blanks and the like as \040 (octal). </summary>
        private static string UnescapeMountField(string sField)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < sField.Length; i++)
            {
                if (sField[i] == '\\' && i + 3 < sField.Length
                    && char.IsDigit(sField[i + 1]) && char.IsDigit(sField[i + 2]) && char.IsDigit(sField[i + 3]))
                {
                    text.Append((char)Convert.ToInt32(sField.Substring(i + 1, 3), 8));
                    i += 3;
                }
                else
                {
                    text.Append(sField[i]);
                }
            }
            return text.ToString();
        }

        private static string DiskSerialNumber(string sDisk)
        {
            string sSerial = ReadText("/sys/block/" + sDisk + "/serial") ?? ReadText("/sys/block/" + sDisk + "/device/serial");
            if (sSerial == null)
            {
                // SCSI/SATA: VPD page 0x80 holds the unit serial number after a 4-byte header
                try
                {
                    string sVpd = "/sys/block/" + sDisk + "/device/vpd_pg80";
                    if (File.Exists(sVpd))
                    {
                        byte[] page = File.ReadAllBytes(sVpd);
                        if (page.Length > 4)
                            sSerial = Encoding.ASCII.GetString(page, 4, Math.Min(page[3], page.Length - 4)).Trim('\0', ' ');
                    }
                }
                catch (Exception)
                {
                }
            }
            return string.IsNullOrEmpty(sSerial) ? null : sSerial;
        }

        /// <summary> The MBR disk signature (bytes 440..443); null for a GPT disk or an unreadable one. </summary>
        private static object MbrSignature(string sDisk)
        {
            try
            {
                byte[] sector = new byte[512];
                using (FileStream stream = new FileStream("/dev/" + sDisk, FileMode.Open, FileAccess.Read))
                {
                    if (stream.Read(sector, 0, 512) != 512)
                        return null;
                }
                if (sector[510] != 0x55 || sector[511] != 0xAA)
                    return null;
                for (int nEntry = 0; nEntry < 4; nEntry++)
                {
                    if (sector[446 + nEntry * 16 + 4] == 0xEE)
                        return null;   // protective MBR of a GPT disk
                }
                return BitConverter.ToUInt32(sector, 440);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region Shares

        /// <summary> The shares of this machine: the sections of the Samba configuration. </summary>
        private static List<WmiInstance> Shares()
        {
            // Only the sections of smb.conf become shares, skipping [global] but keeping [homes]
            // and [printers]. Windows' Win32_Share also lists its administrative shares such as C$
            // and IPC$, which have no counterpart here. A share takes its Path from its last "path
            // =" line, and a share without one gets no Path.
            List<WmiInstance> instances = new List<WmiInstance>();
            const string sConfig = "/etc/samba/smb.conf";
            if (!File.Exists(sConfig))
                return instances;
            WmiInstance share = null;
            foreach (string sRawLine in File.ReadAllLines(sConfig))
            {
                string sLine = sRawLine.Trim();
                if (sLine.StartsWith("[") && sLine.EndsWith("]"))
                {
                    string sName = sLine.Substring(1, sLine.Length - 2).Trim();
                    share = null;
                    if (!string.Equals(sName, "global", StringComparison.OrdinalIgnoreCase))
                    {
                        share = new WmiInstance("Win32_Share").Key("Name", sName);
                        instances.Add(share);
                    }
                }
                else if (share != null && sLine.StartsWith("path", StringComparison.OrdinalIgnoreCase) && sLine.Contains("="))
                {
                    share.Set("Path", sLine.Substring(sLine.IndexOf('=') + 1).Trim());
                }
            }
            return instances;
        }

        #endregion

        #region Files

        private static string ReadText(string sFile)
        {
            try
            {
                if (File.Exists(sFile))
                    return File.ReadAllText(sFile).Trim('\0', ' ', '\n', '\r', '\t');
            }
            catch (Exception)
            {
            }
            return null;
        }

        private static Dictionary<string, string> ReadKeyValueFile(string sFile)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            string sText = ReadText(sFile);
            if (sText == null)
                return values;
            foreach (string sLine in sText.Split('\n'))
            {
                int nEquals = sLine.IndexOf('=');
                if (nEquals > 0)
                    values[sLine.Substring(0, nEquals).Trim()] = sLine.Substring(nEquals + 1).Trim().Trim('"');
            }
            return values;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static string ReadLink(string sPath)
        {
            try
            {
                byte[] buffer = new byte[4096];
                int nLength = readlink(sPath, buffer, buffer.Length);
                return nLength > 0 ? Encoding.UTF8.GetString(buffer, 0, nLength) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary> The device path behind /sys/block/NAME (a symbolic link into /sys/devices). </summary>
        private static string RealSysPath(string sDir)
        {
            string sTarget = ReadLink(sDir);
            if (sTarget == null)
                return sDir;
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sDir), sTarget));
        }

        #endregion
    }
}
