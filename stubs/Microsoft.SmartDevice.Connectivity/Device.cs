// Stand-in for Microsoft.SmartDevice.Connectivity (see Emulator.cs): a device of the platform. The
// emulator connects and works on its folder; the phone's Connect fails, as when no phone is attached.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.SmartDevice.Connectivity
{
    public class Device
    {
        private readonly bool _isEmulator;
        private bool _connected;

        internal Device(Platform platform, Guid id, string name, bool isEmulator)
        {
            Platform = platform;
            Id = id;
            Name = name;
            _isEmulator = isEmulator;
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public Platform Platform { get; private set; }

        public bool IsConnected()
        {
            return _connected;
        }

        public void Connect()
        {
            if (!_isEmulator)
            {
                throw new InvalidOperationException("No phone is attached to this computer, or the phone is locked.");
            }
            Directory.CreateDirectory(Path.Combine(Emulator.Folder, "Applications"));
            _connected = true;
        }

        public void Disconnect()
        {
            _connected = false;
        }

        /// <summary>
        /// Brings the device's window to the front; the emulator of this stand-in has no window.
        /// </summary>
        public void Activate()
        {
            EnsureConnected();
        }

        public SystemInfo GetSystemInfo()
        {
            EnsureConnected();
            return new SystemInfo();
        }

        public Collection<RemoteApplication> GetInstalledApplications()
        {
            EnsureConnected();
            var apps = Directory.GetDirectories(Path.Combine(Emulator.Folder, "Applications"))
                .Select(folder => new Guid(Path.GetFileName(folder)))
                .Where(id => File.Exists(Emulator.Package(id)))
                .Select(id => new RemoteApplication(this, id));
            return new Collection<RemoteApplication>(apps.ToList());
        }

        /// <summary>
        /// A product id that is not installed stands for one of the phone's own applications, which
        /// can be launched but have no package or store here.
        /// </summary>
        public RemoteApplication GetApplication(Guid productId)
        {
            EnsureConnected();
            return new RemoteApplication(this, productId);
        }

        public bool IsApplicationInstalled(Guid productId)
        {
            EnsureConnected();
            return File.Exists(Emulator.Package(productId));
        }

        public RemoteApplication InstallApplication(Guid productId, Guid instanceId, string genre, string iconPath, string xapPath)
        {
            if (IsApplicationInstalled(productId))
            {
                throw new InvalidOperationException("The application " + productId + " is already installed.");
            }
            if (!File.Exists(xapPath))
            {
                throw new FileNotFoundException("The package was not found.", xapPath);
            }
            Directory.CreateDirectory(Emulator.IsolatedStore(productId));
            File.Copy(xapPath, Emulator.Package(productId));
            return new RemoteApplication(this, productId);
        }

        internal void EnsureConnected()
        {
            if (!_connected)
            {
                throw new InvalidOperationException("The device " + Name + " is not connected.");
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as Device;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The emulator runs on this machine, so its system information is this machine's.
    /// </summary>
    public class SystemInfo
    {
        internal SystemInfo()
        {
            var version = Environment.OSVersion.Version;
            OSMajor = version.Major;
            OSMinor = version.Minor;
            OSBuildNo = version.Build;
            NumberOfProcessors = Environment.ProcessorCount;
            ProcessorArchitecture = RuntimeInformation.OSArchitecture.ToString();
            InstructionSet = RuntimeInformation.ProcessArchitecture.ToString();
            TotalPhys = ReadMemInfo("MemTotal:");
            AvailPhys = ReadMemInfo("MemAvailable:");
        }

        public int OSMajor { get; private set; }

        public int OSMinor { get; private set; }

        public int OSBuildNo { get; private set; }

        public int NumberOfProcessors { get; private set; }

        public string ProcessorArchitecture { get; private set; }

        public string InstructionSet { get; private set; }

        public ulong TotalPhys { get; private set; }

        public ulong AvailPhys { get; private set; }

        /// <summary>
        /// Bytes of a /proc/meminfo line (given there in kB); 0 where the machine has no such file.
        /// </summary>
        private static ulong ReadMemInfo(string key)
        {
            const string memInfo = "/proc/meminfo";
            if (!File.Exists(memInfo))
            {
                return 0;
            }
            var line = File.ReadAllLines(memInfo).FirstOrDefault(l => l.StartsWith(key, StringComparison.Ordinal));
            if (line == null)
            {
                return 0;
            }
            var kiloBytes = line.Substring(key.Length).Trim().Split(' ')[0];
            return ulong.Parse(kiloBytes) * 1024;
        }
    }
}
