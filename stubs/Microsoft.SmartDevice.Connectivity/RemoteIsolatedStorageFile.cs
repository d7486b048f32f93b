// Stand-in for Microsoft.SmartDevice.Connectivity (see Emulator.cs): an application's isolated store,
// kept as a folder in the emulator's folder. Paths are store-relative with leading backslashes ("\",
// "\\Folder\b.txt"); repeated backslashes name the same place. Listed names are given as the device
// gives them: the store root \Applications\Data\<product id>\Data\IsolatedStore\, the path as asked,
// a backslash and the item's name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.SmartDevice.Connectivity
{
    public class RemoteIsolatedStorageFile
    {
        private readonly Device _device;
        private readonly Guid _productId;

        internal RemoteIsolatedStorageFile(Device device, Guid productId)
        {
            _device = device;
            _productId = productId;
        }

        public List<RemoteFileInfo> GetDirectoryListing(string path)
        {
            var folder = new DirectoryInfo(Local(path));
            if (!folder.Exists)
            {
                throw new DirectoryNotFoundException(path);
            }
            var prefix = @"\Applications\Data\" + _productId + @"\Data\IsolatedStore\" + path + @"\";
            return folder.GetFileSystemInfos().Select(item => new RemoteFileInfo(prefix + item.Name, item)).ToList();
        }

        public bool FileExists(string path)
        {
            return File.Exists(Local(path));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(Local(path));
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(Local(path));
        }

        /// <summary>
        /// Deletes the folder with all it holds.
        /// </summary>
        public void DeleteDirectory(string path)
        {
            Directory.Delete(Local(path), true);
        }

        public void DeleteFile(string path)
        {
            var file = Local(path);
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(path);
            }
            File.Delete(file);
        }

        public void SendFile(string desktopPath, string devicePath, bool overwrite)
        {
            File.Copy(desktopPath, Local(devicePath), overwrite);
        }

        public void ReceiveFile(string devicePath, string desktopPath, bool overwrite)
        {
            File.Copy(Local(devicePath), desktopPath, overwrite);
        }

        private string Local(string path)
        {
            _device.EnsureConnected();
            var parts = (path ?? string.Empty).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            return Path.Combine(new[] { Emulator.IsolatedStore(_productId) }.Concat(parts).ToArray());
        }
    }

    public class RemoteFileInfo
    {
        private readonly bool _isDirectory;

        internal RemoteFileInfo(string name, FileSystemInfo item)
        {
            Name = name;
            _isDirectory = item is DirectoryInfo;
            Length = _isDirectory ? 0 : ((FileInfo)item).Length;
            CreationTime = item.CreationTime;
            LastAccessTime = item.LastAccessTime;
            LastWriteTime = item.LastWriteTime;
        }

        public string Name { get; private set; }

        public long Length { get; private set; }

        public DateTime CreationTime { get; private set; }

        public DateTime LastAccessTime { get; private set; }

        public DateTime LastWriteTime { get; private set; }

        public bool IsDirectory()
        {
            return _isDirectory;
        }
    }
}
