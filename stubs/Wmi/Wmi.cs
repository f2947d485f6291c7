// Stand-in for WMI (System.Management), the Windows management service, which Mono
// does not implement: it answers the service's WQL queries from this Linux machine's
// /proc, /sys and /etc files, read at each query. Only the members Service1 calls.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    /// <summary>
    /// Only the members and values Service1 uses are declared here; System.Management defines more
    /// of each enumeration.
    /// </summary>
    public enum AuthenticationLevel { PacketPrivacy = 6 }

    public enum ImpersonationLevel { Impersonate = 3 }

    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public AuthenticationLevel Authentication { get; set; }
        public ImpersonationLevel Impersonation { get; set; }
        public string Authority { get; set; }
    }

    public class ObjectQuery
    {
        internal readonly string QueryString;

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class ManagementScope
    {
        string path;

        public ManagementScope() : this(@"\root\cimv2") { }

        public ManagementScope(string path) : this(path, null) { }

        /// <summary>
        /// The options are dropped, so credentials have no effect here; real WMI uses them to
        /// authenticate, and it refuses credentials on a local connection.
        /// </summary>
        public ManagementScope(string path, ConnectionOptions options)
        {
            this.path = path;
        }

        // Only this machine can be reached: any other host fails as an unreachable WMI does.
        public void Connect()
        {
            if (!path.StartsWith(@"\\"))
                return;
            string host = path.Substring(2).Split('\\')[0];
            bool local = host == "." || string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Any(a => a.Address.ToString() == host);
            if (!local)
                throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
        }
    }

    public class ManagementObject
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            // An unknown name throws KeyNotFoundException from the dictionary; real WMI throws
            // ManagementException "Not found".
            get { return properties[propertyName]; }
            internal set { properties[propertyName] = value; }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        // Holds no handle of its own to release.
        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        const int SampleMilliseconds = 250;

        /// <summary>
        /// Real WMI returns one Win32_Processor instance per processor; Processor() here always
        /// returns one.
        /// </summary>
        static readonly Dictionary<string, Func<List<ManagementObject>>> classes = new Dictionary<string, Func<List<ManagementObject>>>(StringComparer.OrdinalIgnoreCase)
        {
            { "Win32_OperatingSystem", OperatingSystem },
            { "Win32_ComputerSystem", ComputerSystem },
            { "Win32_Processor", Processor },
            { "Win32_LogicalDisk", LogicalDisk },
            { "Win32_PerfFormattedData_Tcpip_NetworkInterface", NetworkInterfaceTraffic },
            { "Win32_PerfFormattedData_PerfDisk_LogicalDisk", DiskTraffic },
            { "MSAcpi_ThermalZoneTemperature", ThermalZoneTemperature },
        };

        ManagementScope scope;
        ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        // Holds no handle of its own to release.
        public void Dispose() { }

        // SELECT * FROM <class> [WHERE <property>=<value>]
        public ManagementObjectCollection Get()
        {
            scope.Connect();
            Match wql = Regex.Match(query.QueryString, @"^\s*select\s+\*\s+from\s+(\w+)(?:\s+where\s+(\w+)\s*=\s*'?([^']*?)'?)?\s*$", RegexOptions.IgnoreCase);
            Func<List<ManagementObject>> read;
            if (!wql.Success || !classes.TryGetValue(wql.Groups[1].Value, out read))
                throw new ArgumentException("Invalid class: " + query.QueryString);
            List<ManagementObject> found = read();
            if (wql.Groups[2].Success)
                found = found.Where(o => string.Equals(Convert.ToString(o[wql.Groups[2].Value]), wql.Groups[3].Value, StringComparison.OrdinalIgnoreCase)).ToList();
            return new ManagementObjectCollection(found);
        }

        static ManagementObject Object(params object[] namesAndValues)
        {
            ManagementObject o = new ManagementObject();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                o[(string)namesAndValues[i]] = namesAndValues[i + 1];
            return o;
        }

        // The counters that read() gives, read twice a short sample apart: their growth, and the seconds between.
        static Dictionary<string, double[]> Growth(Func<Dictionary<string, double[]>> read, out double seconds)
        {
            Dictionary<string, double[]> before = read();
            Stopwatch watch = Stopwatch.StartNew();
            Thread.Sleep(SampleMilliseconds);
            Dictionary<string, double[]> after = read();
            seconds = watch.Elapsed.TotalSeconds;
            return after.Where(a => before.ContainsKey(a.Key))
                .ToDictionary(a => a.Key, a => a.Value.Select((v, i) => v - before[a.Key][i]).ToArray());
        }

        static ulong MemInfoKB(Dictionary<string, ulong> memInfo, string name)
        {
            ulong kb;
            return memInfo.TryGetValue(name, out kb) ? kb : 0;
        }

        static List<ManagementObject> OperatingSystem()
        {
            Dictionary<string, ulong> memInfo = File.ReadAllLines("/proc/meminfo").Select(l => l.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .ToDictionary(f => f[0], f => ulong.Parse(f[1]));
            string caption = File.ReadAllLines("/etc/os-release").Where(l => l.StartsWith("PRETTY_NAME=")).Select(l => l.Substring(12).Trim('"')).FirstOrDefault() ?? "Linux";
            ulong total = MemInfoKB(memInfo, "MemTotal"), free = MemInfoKB(memInfo, "MemAvailable");
            return new List<ManagementObject> { Object(
                "CSName", Environment.MachineName,
                "Caption", caption,
                "FreePhysicalMemory", free,
                "TotalVisibleMemorySize", total,
                "FreeVirtualMemory", free + MemInfoKB(memInfo, "SwapFree"),
                "TotalVirtualMemorySize", total + MemInfoKB(memInfo, "SwapTotal"),
                "NumberOfProcesses", (uint)Directory.GetDirectories("/proc").Count(d => Path.GetFileName(d).All(char.IsDigit))) };
        }

        static List<ManagementObject> ComputerSystem()
        {
            string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            if (string.IsNullOrEmpty(domain) || domain == "(none)")
                domain = "WORKGROUP";
            return new List<ManagementObject> { Object("Name", Environment.MachineName, "Domain", domain) };
        }

        static List<ManagementObject> Processor()
        {
            string name = File.ReadAllLines("/proc/cpuinfo").Where(l => l.StartsWith("model name")).Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault()
                ?? RuntimeInformation.OSArchitecture.ToString();
            double seconds;
            double[] cpu = Growth(() => new Dictionary<string, double[]> { { "cpu", File.ReadAllLines("/proc/stat")[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(double.Parse).ToArray() } }, out seconds)["cpu"];
            double all = cpu.Sum(), idle = cpu[3] + cpu[4];
            return new List<ManagementObject> { Object("Name", name, "DeviceID", "CPU0", "LoadPercentage", (ushort)(all > 0 ? Math.Round(100 * (all - idle) / all) : 0)) };
        }

        static List<ManagementObject> LogicalDisk()
        {
            return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                .Select(d => Object("Name", d.Name, "DriveType", 3u, "Size", (ulong)d.TotalSize, "FreeSpace", (ulong)d.TotalFreeSpace)).ToList();
        }

        static ulong BitsPerSecond(string interfaceName)
        {
            try
            {
                long megabits = long.Parse(File.ReadAllText("/sys/class/net/" + interfaceName + "/speed").Trim());
                return megabits > 0 ? (ulong)megabits * 1000000 : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        static List<ManagementObject> NetworkInterfaceTraffic()
        {
            double seconds;
            Dictionary<string, double[]> growth = Growth(() => File.ReadAllLines("/proc/net/dev").Skip(2).Select(l => l.Split(':'))
                .Where(f => f[0].Trim() != "lo")
                .ToDictionary(f => f[0].Trim(), f => { string[] c = f[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); return new[] { double.Parse(c[0]), double.Parse(c[8]) }; }), out seconds);
            return growth.Select(g => Object("Name", g.Key,
                "BytesReceivedPerSec", (ulong)(g.Value[0] / seconds),
                "BytesSentPerSec", (ulong)(g.Value[1] / seconds),
                "CurrentBandwidth", BitsPerSecond(g.Key))).ToList();
        }

        static List<ManagementObject> DiskTraffic()
        {
            double seconds;
            double[] sectors = Growth(() => new Dictionary<string, double[]> { { "_Total", File.ReadAllLines("/proc/diskstats").Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => Directory.Exists("/sys/block/" + f[2]))
                .Aggregate(new double[2], (sum, f) => new[] { sum[0] + double.Parse(f[5]), sum[1] + double.Parse(f[9]) }) } }, out seconds)["_Total"];
            return new List<ManagementObject> { Object("Name", "_Total",
                "DiskReadBytesPersec", (ulong)(sectors[0] * 512 / seconds),
                "DiskWriteBytesPersec", (ulong)(sectors[1] * 512 / seconds)) };
        }

        static List<ManagementObject> ThermalZoneTemperature()
        {
            return Directory.GetDirectories("/sys/class/thermal", "thermal_zone*").Where(z => File.Exists(z + "/temp"))
                .Select(z => Object("CurrentTemperature", (uint)(long.Parse(File.ReadAllText(z + "/temp").Trim()) / 100 + 2732))).ToList();
        }
    }
}
