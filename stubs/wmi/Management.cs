/*
 * Stand-in for WMI (System.Management), which Mono does not implement (it throws
 * NotImplementedException). Built as System.Management.dll 4.0.0.0 and loaded by Mono from the
 * folder that MONO_PATH names, in place of its own. Only what Common.Util calls, read from this
 * machine:
 *   - class "Win32_NetworkAdapterConfiguration": one instance per network interface of
 *     /sys/class/net, in index order, with "MacAddress" written as Windows writes it
 *     (AA:BB:CC:DD:EE:FF) and "IPEnabled" true for an interface that is up, not loopback and has
 *     an address;
 *   - object "win32_process.handle='N'": "ParentProcessId" from /proc/N/stat. Get() throws for a
 *     process that is gone, as WMI does.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementBaseObject : IDisposable
    {
        internal Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        protected string path;

        public ManagementObject(string path)
        {
            this.path = path;
        }

        public void Get()
        {
            Match process = Regex.Match(path, @"^win32_process\.handle='(\d+)'$", RegexOptions.IgnoreCase);
            if (!process.Success)
                throw new NotSupportedException(path);
            // pid (comm) state ppid ...: comm may hold spaces and brackets, so count after its last ')'
            string stat = File.ReadAllText("/proc/" + process.Groups[1].Value + "/stat");
            string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
            properties["ParentProcessId"] = uint.Parse(fields[1]);
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path)
            : base(path)
        {
        }

        public ManagementObjectCollection GetInstances()
        {
            if (!path.Equals("Win32_NetworkAdapterConfiguration", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException(path);
            const int IFF_UP = 0x1, IFF_LOOPBACK = 0x8;
            Dictionary<string, NetworkInterface> addressed = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.GetIPProperties().UnicastAddresses.Count > 0)
                .ToDictionary(n => n.Name);
            List<ManagementBaseObject> adapters = new List<ManagementBaseObject>();
            foreach (string dir in Directory.GetDirectories("/sys/class/net").OrderBy(d => int.Parse(File.ReadAllText(d + "/ifindex").Trim())))
            {
                int flags = Convert.ToInt32(File.ReadAllText(dir + "/flags").Trim(), 16);
                ManagementObject adapter = new ManagementObject(dir);
                adapter.properties["MacAddress"] = File.ReadAllText(dir + "/address").Trim().ToUpperInvariant();
                adapter.properties["IPEnabled"] = (flags & IFF_UP) != 0 && (flags & IFF_LOOPBACK) == 0 && addressed.ContainsKey(Path.GetFileName(dir));
                adapters.Add(adapter);
            }
            return new ManagementObjectCollection(adapters);
        }
    }

    public class ManagementObjectCollection
    {
        private List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects.GetEnumerator());
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private List<ManagementBaseObject>.Enumerator e;

            internal ManagementObjectEnumerator(List<ManagementBaseObject>.Enumerator e)
            {
                this.e = e;
            }

            public ManagementBaseObject Current { get { return e.Current; } }

            object IEnumerator.Current { get { return e.Current; } }

            public bool MoveNext() { return e.MoveNext(); }

            public void Reset() { throw new NotSupportedException(); }

            public void Dispose() { }
        }
    }
}
