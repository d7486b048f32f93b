// Stand-in for Microsoft.SmartDevice.Connectivity (see Emulator.cs): an application on the emulator,
// working on its package, its running mark and its isolated store in the emulator's folder.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;

namespace Microsoft.SmartDevice.Connectivity
{
    public class RemoteApplication
    {
        private readonly Device _device;

        internal RemoteApplication(Device device, Guid productId)
        {
            _device = device;
            ProductID = productId;
        }

        public Guid ProductID { get; private set; }

        /// <summary>
        /// The Title of the App element in the installed package's WMAppManifest.xml; throws where
        /// the package names no title.
        /// </summary>
        public string Title
        {
            get
            {
                EnsureInstalled();
                using (var archive = ZipFile.OpenRead(Emulator.Package(ProductID)))
                {
                    var entry = archive.Entries.FirstOrDefault(e => e.Name == "WMAppManifest.xml");
                    if (entry != null)
                    {
                        var manifest = new XmlDocument { XmlResolver = null };
                        using (var stream = entry.Open())
                        {
                            manifest.Load(stream);
                        }
                        var title = manifest.SelectSingleNode("//App/@Title");
                        if (title != null && title.Value.Length > 0)
                        {
                            return title.Value;
                        }
                    }
                }
                throw new InvalidOperationException("The package of " + ProductID + " names no title.");
            }
        }

        public void Launch()
        {
            _device.EnsureConnected();
            var mark = Emulator.RunningMark(ProductID);
            Directory.CreateDirectory(Path.GetDirectoryName(mark));
            File.WriteAllText(mark, DateTime.Now.ToString("o"));
        }

        public void TerminateRunningInstances()
        {
            _device.EnsureConnected();
            File.Delete(Emulator.RunningMark(ProductID));
        }

        public void Uninstall()
        {
            EnsureInstalled();
            File.Delete(Emulator.RunningMark(ProductID));
            Directory.Delete(Emulator.ApplicationFolder(ProductID), true);
        }

        /// <summary>
        /// Replaces the installed package and keeps the isolated store.
        /// </summary>
        public void UpdateApplication(string genre, string iconPath, string xapPath)
        {
            EnsureInstalled();
            File.Copy(xapPath, Emulator.Package(ProductID), true);
        }

        public RemoteIsolatedStorageFile GetIsolatedStore()
        {
            EnsureInstalled();
            Directory.CreateDirectory(Emulator.IsolatedStore(ProductID));
            return new RemoteIsolatedStorageFile(_device, ProductID);
        }

        private void EnsureInstalled()
        {
            if (!_device.IsApplicationInstalled(ProductID))
            {
                throw new InvalidOperationException("The application " + ProductID + " is not installed.");
            }
        }
    }
}
