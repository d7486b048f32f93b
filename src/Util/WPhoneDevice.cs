/*
 * Lists the devices of one platform through the Microsoft.SmartDevice.Connectivity
 * DatastoreManager, connects one of them and keeps it in shared static state (CurrentDevice,
 * SystemInfo, IsConnected, Error), and maps fixed enum values to product GUIDs to list core apps
 * and settings. The file methods look up an app by GUID on CurrentDevice, open its remote isolated
 * store, and turn an IsoFilesView node's FullName into a store path by removing the root prefix
 * from GetIsolatedStoreRootPath. GetIsoFiles builds the node tree through recursive GetIsoDir, and
 * the copy, rename and delete methods take their nodes from that tree. Connect has to succeed
 * first, because those methods dereference CurrentDevice without a check.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SmartDevice.Connectivity;

#endregion

namespace WindowsPhoneToolbox.Util
{
    /// <summary>
    /// WPhoneDevice
    /// </summary>
    public static class WPhoneDevice
    {
        /// <summary>
        /// Gets the GUID app.
        /// </summary>
        /// <param name="name">The CoreNameApp.</param>
        /// <returns></returns>
        public static Guid GuidApp(CoreNameSettings name)
        {
            // Each enum value maps to one fixed GUID; a value with no case throws
            // ArgumentOutOfRangeException.
            switch (name)
            {
                case CoreNameSettings.DateAndTime:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5606");
                case CoreNameSettings.LockWallpaper:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5607");
                case CoreNameSettings.Keyboard:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5608");
                case CoreNameSettings.Brightness:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA560B");
                case CoreNameSettings.RegionLanguage:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA560C");
                case CoreNameSettings.RingtoneSounds:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA560D");
                case CoreNameSettings.Theme:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA560E");
                case CoreNameSettings.EmailAccounts:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5616");
                case CoreNameSettings.PhoneCall:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA561C");
                case CoreNameSettings.CellularNetwork:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA561F");
                case CoreNameSettings.Bluetooth:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5620");
                case CoreNameSettings.AirplaneMode:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5621");
                case CoreNameSettings.Office:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5622");
                case CoreNameSettings.Wifi:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5623");
                case CoreNameSettings.Speech:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5624");
                case CoreNameSettings.InternetSharing:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5629");
                case CoreNameSettings.PhoneUpdate:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5640");
                case CoreNameSettings.Location:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5642");
                case CoreNameSettings.InternetExplorer:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5663");
                case CoreNameSettings.Search:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5664");
                case CoreNameSettings.Feedback:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5670");
                case CoreNameSettings.BatterySaver:
                    // This is the one GUID in this switch that does not share the prefix of the
                    // other cases.
                    return new Guid("AFE91DD5-26FB-4ba6-A5A4-4BCEDE8FB3E6");
                case CoreNameSettings.About:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5605");
                default:
                    // ListSettingsCore calls this for every name of CoreNameSettings, so an enum
                    // member without a case makes that whole listing throw.
                    throw new ArgumentOutOfRangeException("name");
            }
        }

        /// <summary>
        /// Same mapping for CoreNameAplications. ListApplicationsCore calls it for every member, so
        /// each member needs a case here or the listing throws ArgumentOutOfRangeException.
        /// </summary>
        public static Guid GuidApp(CoreNameAplications name)
        {
            switch (name)
            {
                case CoreNameAplications.Alarms:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA560A");
                case CoreNameAplications.Calendar:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5612");
                case CoreNameAplications.CallHistory:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5611");
                case CoreNameAplications.Calculator:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5603");
                case CoreNameAplications.Messaging:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5610");
                case CoreNameAplications.Zune:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5630");
                case CoreNameAplications.People:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5615");
                case CoreNameAplications.Pictures:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5632");
                case CoreNameAplications.Camera:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5631");
                case CoreNameAplications.Marketplace:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5633");
                case CoreNameAplications.Games:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5634");
                case CoreNameAplications.Office:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA561E");
                case CoreNameAplications.Maps:
                    return new Guid("5B04B775-356B-4AA0-AAF8-6491FFEA5661");
                default:
                    throw new ArgumentOutOfRangeException("name");
            }
        }

        /// <summary>
        /// List of devices avaliable
        /// </summary>
        private static List<Device> _avaliabledevices;

        /// <summary>
        /// Cached device list shared by all callers.
        /// </summary>
        public static List<Device> AvaliableDevices
        {
            get
            {
                // Filled on the first read only. Nothing in this class resets the field, so
                // devices that appear later show up only through a direct ListDevices call.
                return _avaliabledevices ?? (_avaliabledevices = ListDevices());
            }
        }

        /// <summary>
        /// Lists the devices.
        /// </summary>
        /// <returns></returns>
        public static List<Device> ListDevices()
        {
            // A new datastore manager is opened on each call, using the current culture's LCID.
            var manager = new DatastoreManager(CultureInfo.CurrentCulture.LCID);
            // First throws InvalidOperationException when no platform has the name in
            // Constants.WPlataform7.
            var platform = manager.GetPlatforms().First(p0 => p0.Name == Constants.WPlataform7);
            var defaultDevice = platform.GetDevice(platform.GetDefaultDeviceId());

            // The default device is filtered out by Id and then put at index 0, so it appears once
            // and always first.
            var devices = platform.GetDevices().Where(d => d.Id != defaultDevice.Id).ToList();
            devices.Insert(0, defaultDevice);

            return devices;
        }

        /// <summary>
        /// Repeats the platform lookup of ListDevices without touching the cached list, and throws
        /// the same way when the platform is missing.
        /// </summary>
        public static Device DefaultDevice()
        {
            var manager = new DatastoreManager(CultureInfo.CurrentCulture.LCID);
            var platform = manager.GetPlatforms().First(p0 => p0.Name == Constants.WPlataform7);
            return platform.GetDevice(platform.GetDefaultDeviceId());
        }

        /// <summary>
        /// List core applications of the device
        /// </summary>
        /// <returns>Collection</returns>
        public static Collection<AppPhoneRemoteApplication> ListApplicationsCore()
        {
            // Builds entries from the enum itself rather than from the device, so no connection is
            // needed.
            var list = new Collection<AppPhoneRemoteApplication>();
            foreach (string s in Enum.GetNames(typeof(CoreNameAplications)))
            {
                // Each name is parsed back to its value to get the GUID, and the name fills both
                // ProductName and AliasName. For Calculator, ProductId is that case's GUID in
                // Guid.ToString's default lowercase hyphenated form, and both names are
                // "Calculator".
                var app = new AppPhoneRemoteApplication
                    {
                        ProductId = GuidApp((CoreNameAplications) Enum.Parse(typeof (CoreNameAplications), s)).ToString(),
                        ProductName = s,
                        AliasName = s,
                        IsCoreApp = true
                    };
                list.Add(app);
            }
            return list;
        }

        /// <summary>
        /// Same as ListApplicationsCore but over CoreNameSettings; it also needs no connection.
        /// </summary>
        public static Collection<AppPhoneRemoteApplication> ListSettingsCore()
        {
            var list = new Collection<AppPhoneRemoteApplication>();
            foreach (string s in Enum.GetNames(typeof(CoreNameSettings)))
            {
                var app = new AppPhoneRemoteApplication
                          {
                              ProductId = GuidApp((CoreNameSettings)Enum.Parse(typeof(CoreNameSettings), s)).ToString(),
                              ProductName = s,
                              AliasName = s,
                              IsCoreApp = true
                          };
                list.Add(app);
            }
            return list;
        }

        /// <summary>
        /// List APPs Installed in device
        /// </summary>
        /// <returns>Collection</returns>
        public static Collection<AppPhoneRemoteApplication> ListApplicationsInstalled()
        {
            // Requires a device set by Connect; with CurrentDevice null the loop throws
            // NullReferenceException.
            var list = new Collection<AppPhoneRemoteApplication>();
            foreach (var app in CurrentDevice.GetInstalledApplications())
            {
                // The product ID string is the fallback name when no title is found.
                string productname = app.ProductID.ToString();
                string aliasname = string.Empty;
                // Reading Title can throw, and the catch then looks the app up by its GUID string
                // in WpIsolateSaveData. An empty title that does not throw keeps the ID and skips
                // that lookup.
                try
                {
                    if (!string.IsNullOrEmpty(app.Title))
                    {
                        productname = app.Title;
                    }
                }
                catch
                {
                    var wpapp =
                        WpIsolateSaveData.Current.WpApplication.Find(a0 => a0.Guid == app.ProductID.ToString());
                    if (wpapp != null)
                    {
                        productname = wpapp.Title;
                        // Only the stored data supplies an alias; on every other path AliasName
                        // stays empty.
                        aliasname = wpapp.RenameTitle;
                    }
                }
                var refapp = new AppPhoneRemoteApplication
                    {
                        ProductId = app.ProductID.ToString(),
                        ProductName = productname,
                        AliasName = aliasname,
                        IsCoreApp = false
                    };
                list.Add(refapp);
            }
            return list;
        }

        /// <summary>
        /// Set by Connect and left in place by Disconnect; every file method goes through it.
        /// </summary>
        public static Device CurrentDevice { get; private set; }

        /// <summary>
        /// Filled from the device on a successful Connect and set to null when Connect fails.
        /// </summary>
        public static SystemInfo SystemInfo { get; private set; }

        /// <summary>
        /// Cached flag that reflects the device only as of the last Connect, Disconnect or
        /// ValidateConnected call.
        /// </summary>
        public static bool IsConnected { get; private set; }

        /// <summary>
        /// Empty after a success or Disconnect. After a failed connect it holds Resources.CnnErr
        /// followed by the exception message.
        /// </summary>
        public static string Error { get; private set; }

        /// <summary>
        /// Validates the connected.
        /// </summary>
        /// <returns></returns>
        public static bool ValidateConnected()
        {
            // Asks the device again instead of trusting the cached flag, and stores the answer for
            // later reads of IsConnected.
            IsConnected = CurrentDevice != null && CurrentDevice.IsConnected();
            return IsConnected;
        }
        
        /// <summary>
        /// Disconnect
        /// </summary>
        public static void Disconnect()
        {
            // Only a live device is disconnected. CurrentDevice and SystemInfo are left set; only
            // the flag and Error are reset.
            if (CurrentDevice != null && CurrentDevice.IsConnected())
                CurrentDevice.Disconnect();
            Error = string.Empty;
            IsConnected = false;
        }

        /// <summary>
        /// Connect The Device
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool Connect(Device device)
        {
            // The new device replaces the old one before any check, so passing null also drops the
            // previous device.
            CurrentDevice = device;
            if (CurrentDevice != null)
            {
                // An already connected device is kept without calling Connect again; in that case
                // only SystemInfo is refreshed.
                if (CurrentDevice.IsConnected())
                {
                    SystemInfo = CurrentDevice.GetSystemInfo();
                    IsConnected = true;
                    Error = string.Empty;
                    return true;
                }
                try
                {
                    // Connect and GetSystemInfo are both inside the try, so a failure in either
                    // lands in the catch.
                    CurrentDevice.Connect();
                    SystemInfo = CurrentDevice.GetSystemInfo();
                    IsConnected = true;
                    Error = string.Empty;
                }
                catch (Exception ex)
                {
                    // On failure the device and system info are dropped, so later file calls see
                    // CurrentDevice as null rather than a half-opened device.
                    Error = Resources.CnnErr + ex.Message;
                    IsConnected = false;
                    CurrentDevice = null;
                    SystemInfo = null;
                }
            }
            else
            {
                // With a null device nothing is connected, so false is returned.
                IsConnected = false;
            }
            return IsConnected;
        }

        /// <summary>
        /// Get Isolated Store
        /// </summary>
        /// <param name="guidapp"></param>
        /// <returns></returns>
        public static IsoFilesView GetIsoFiles(string guidapp)
        {
            // The GUID string must parse, or the Guid constructor throws FormatException before
            // anything is read from the device.
            var remapp = CurrentDevice.GetApplication(new Guid(guidapp));
            var isofile = remapp.GetIsolatedStore();
            var appName = remapp.ProductID.ToString();
            // Same title fallback as ListApplicationsInstalled, but the stored rename title is not
            // used here.
            try
            {
                if (!string.IsNullOrEmpty(remapp.Title))
                {
                    appName = remapp.Title;
                }
            }
            catch
            {
                var wpapp =
                    WpIsolateSaveData.Current.WpApplication.Find(a0 => a0.Guid == remapp.ProductID.ToString());
                if (wpapp != null)
                {
                    appName = wpapp.Title;
                }
            }
            // The root node has IsRoot set and is given no FullName here. Its Files start the
            // listing at the store root "\" and are null when that listing yields nothing.
            var filesystem = new IsoFilesView
            {
                IsRoot = true,
                Files = GetIsoDir(guidapp, isofile, @"\"),
                Name = appName
            };
            return filesystem;
        }

        /// <summary>
        /// Root path of the applications
        /// </summary>
        /// <param name="guidapp"></param>
        /// <returns></returns>
        public static string GetIsolatedStoreRootPath(string guidapp)
        {
            // Fills the GUID into Constants.RootIsoTemplate. The result is the prefix the other
            // methods strip from each entry's full device name to get a path inside the store.
            return string.Format(Constants.RootIsoTemplate, guidapp);
        }

        /// <summary>
        /// Get Files from a Directory
        /// </summary>
        /// <param name="guidapp"></param>
        /// <param name="isofile"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private static IsoFilesView[] GetIsoDir(string guidapp, RemoteIsolatedStorageFile isofile, string path)
        {
            // Each listed entry's Name is its full device path starting with the root prefix, so
            // names are cut down below.
            var rootFolder = GetIsolatedStoreRootPath(guidapp);
            var listFilesViews = new List<IsoFilesView>();
            try
            {
                var files = isofile.GetDirectoryListing(path);
                foreach (var file in files)
                {
                    // The display name drops the root prefix, then every occurrence of the parent
                    // path (not only a leading one), then all remaining backslashes. For an entry
                    // whose name after the root is @"\\Shared\Media", listed under path
                    // @"\\Shared", this gives @"\Media" and then "Media".
                    if (file.IsDirectory())
                    {
                        //vai recursivo
                        var name = file.Name.Replace(rootFolder, "").Replace(path, "").Replace(@"\", "");

                        var isDiretorySystem = false;
                        // Four fixed folder paths under the root are flagged as system entries.
                        // Any other directory keeps IsSystem false, and files do not set it.
                        switch (file.Name.Replace(rootFolder, ""))
                        {
                            case @"\\Shared":
                                isDiretorySystem = true;
                                break;
                            case @"\\Shared\Transfers":
                                isDiretorySystem = true;
                                break;
                            case @"\\Shared\ShellContent":
                                isDiretorySystem = true;
                                break;
                            case @"\\Shared\Media":
                                isDiretorySystem = true;
                                break;

                            default:
                                break;
                        }
                        var fsv = new IsoFilesView
                            {
                                Files = null,
                                Length = file.Length,
                                DateAccess = file.LastAccessTime,
                                DateCreated = file.CreationTime,
                                DateWrite = file.LastWriteTime,
                                IsDiretory = true,
                                IsSystem = isDiretorySystem,
                                FullName = file.Name,
                                Icon = string.Empty,
                                Name = name
                            };
                        // Recurses with the entry's store-relative path, so the whole tree is read
                        // at once; an empty subfolder gets Files null.
                        fsv.Files = GetIsoDir(guidapp, isofile, file.Name.Replace(rootFolder, ""));
                        listFilesViews.Add(fsv);
                    }
                    else
                    {
                        // Files use the same name derivation as folders and get no children.
                        var name = file.Name.Replace(rootFolder, "").Replace(path, "").Replace(@"\", "");
                        var fsv = new IsoFilesView
                            {
                                Files = null,
                                Length = file.Length,
                                DateAccess = file.LastAccessTime,
                                DateCreated = file.CreationTime,
                                DateWrite = file.LastWriteTime,
                                IsDiretory = false,
                                FullName = file.Name,
                                Icon = string.Empty,
                                Name = name
                            };
                        listFilesViews.Add(fsv);
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any exception from the listing is swallowed, keeping the entries read before it. A
            // folder with no entries, or one whose listing failed at once, returns null instead of
            // an empty array; the copy and delete walks check for that null.
            if (listFilesViews.Count == 0)
            {
                return null;
            }
            return listFilesViews.ToArray();
        }

        /// <summary>
        /// Copy the file to isolated
        /// </summary>
        /// <param name="guidapp"></param>
        /// <param name="isofileinfo"></param>
        /// <param name="newfile"></param>
        /// <param name="overwrite"></param>
        /// <returns></returns>
        public static string CopySendFile(string guidapp, IsoFilesView isofileinfo, string newfile, bool overwrite)
        {
            // The target folder is the node's store path, or the store root when the node is the
            // root. The local file's name is then appended after a backslash.
            var rootFolder = GetIsolatedStoreRootPath(guidapp);

            var remapp = CurrentDevice.GetApplication(new Guid(guidapp));
            var isofile = remapp.GetIsolatedStore();

            var target = string.Empty;
            if (!isofileinfo.IsRoot)
            {
                target = isofileinfo.FullName.Replace(rootFolder, "");
            }

            // For the root node and local file C:\tmp\a.txt, the target becomes "\a.txt".
            var dinfofile = new FileInfo(newfile);
            target = target + "\\" + dinfofile.Name;
            // An empty string means success. Resources.FileExist is returned without sending when
            // the file is already there and overwrite is false.
            if (isofile.FileExists(target) && !overwrite)
            {
                return Resources.FileExist;
            }
            // The local read-only flag is cleared for the transfer and then restored, also when
            // SendFile throws.
            var wasReadOnly = dinfofile.IsReadOnly;
            dinfofile.IsReadOnly = false;
            try
            {
                isofile.SendFile(newfile, target, overwrite);
            }
            finally
            {
                dinfofile.IsReadOnly = wasReadOnly;
            }
            return string.Empty;
        }

        /// <summary>
        /// Copy the file for the desktop
        /// </summary>
        /// <param name="guidapp"></param>
        /// <param name="isofileinfo"></param>
        /// <param name="desktopTarget"></param>
        public static void CopyReceiveFile(string guidapp, IsoFilesView isofileinfo, string desktopTarget)
        {
            // Downloads one file node to the desktop and always overwrites the local copy.
            var rootFolder = GetIsolatedStoreRootPath(guidapp);

            var remapp = CurrentDevice.GetApplication(new Guid(guidapp));
            var isofile = remapp.GetIsolatedStore();

            var target = isofileinfo.FullName.Replace(rootFolder, "");
            var dinfofolder = new DirectoryInfo(desktopTarget);

            if (!isofileinfo.IsRoot)
            {
                // For a non-root node, the node's folder chain is recreated under desktopTarget;
                // CreateDesktopSubdirectory strips the node's own name from the end.
                dinfofolder = CreateDesktopSubdirectory(guidapp, desktopTarget, isofileinfo, isofileinfo.Name);
            }

            // Example: desktopTarget C:\out and a node whose store path is "\Docs\a.txt" with Name
            // "a.txt" end at C:\out\Docs\a.txt.
            var desttarget = Path.Combine(dinfofolder.FullName, isofileinfo.Name);

            isofile.ReceiveFile(target, desttarget, true);
        }

        /// <summary>
        /// Rename File
        /// </summary>
        /// <param name="guidapp"></param>
        /// <param name="isofileinfo"></param>
        /// <param name="newfile"></param>
        public static void RenameFile(string guidapp, IsoFilesView isofileinfo, string newfile)
        {
            // Renames by downloading and re-uploading, using only receive, send and delete on the
            // store.
            var rootFolder = GetIsolatedStoreRootPath(guidapp);

            var remapp = CurrentDevice.GetApplication(new Guid(guidapp));
            var isofile = remapp.GetIsolatedStore();

            var target = string.Empty;
            if (!isofileinfo.IsRoot)
            {
                target = isofileinfo.FullName.Replace(rootFolder, "");
            }

            // The temp file carries the new name, so an existing temp file of that name is
            // overwritten by the download.
            var temppath = Path.GetTempPath() + "\\" + newfile;
            // Only the last segment of the path, the file's name, is replaced.
            var renamedTarget = target.Substring(0, target.LastIndexOf('\\') + 1) + newfile;
            // The steps run in order and each can throw. The old file is deleted only after the
            // upload under the new name has succeeded, and on an exception the temp file is left
            // behind.
            isofile.ReceiveFile(target, temppath, true);
            isofile.SendFile(temppath, renamedTarget, true);
            isofile.DeleteFile(target);
            // Removes the local copy once the device holds the renamed file.
            if (File.Exists(temppath))
                File.Delete(temppath);
        }

        /// <summary>
        /// Delete File in Isolated
        /// </summary>
        /// <param name="guidapp"></param>
        /// <param name="isofileinfo"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string DeleteFile(string guidapp, IsoFilesView isofileinfo, string file)
        {
            // Returns an empty string on success and Resources.FileNotExist when the computed file
            // is missing.
            var rootFolder = GetIsolatedStoreRootPath(guidapp);

            var remapp = CurrentDevice.GetApplication(new Guid(guidapp));
            var isofile = remapp.GetIsolatedStore();

            var target = string.Empty;
            // For a folder or root node, file is a name inside that folder. For a file node, the
            // node itself is deleted and file is ignored.
            if (isofileinfo.IsDiretory || isofileinfo.IsRoot)
            {
                if (!isofileinfo.IsRoot)
                {
                    target = isofileinfo.FullName.Replace(rootFolder, "");
                }
                target = target + "\\" + file;
            }
            else
            {
                target = isofileinfo.FullName.Replace(rootFolder, "");
            }
            // Existence is checked first, so a missing file yields the message instead of reaching
            // DeleteFile.
            if (!isofile.FileExists(target))
            {
                return Resources.FileNotExist;
            }
            isofile.DeleteFile(target);
            return string.Empty;
        }

        /// <summary>
        /// Delete Diretory in Isolated
        /// </summary>
        /// <param name="guidapp"></param>
        /// <param name="isofileinfo"></param>
        public static void DeleteIsoDir(string guidapp, IsoFilesView isofileinfo)
        {
            // Deletes the store path of a folder node. A null node leaves the path empty, and it
            // is passed to DeleteDirectory as it is.
            var remapp = CurrentDevice.GetApplication(new Guid(guidapp));
            var isofile = remapp.GetIsolatedStore();
            var rootFolder = GetIsolatedStoreRootPath(guidapp);
            var path = string.Empty;
            if (isofileinfo != null)
            {
                path = isofileinfo.FullName.Replace(rootFolder, "");
            }
            isofile.DeleteDirectory(path);
        }

        /// <summary>
        /// Create Diretory in Isolated
        /// </summary>
        /// <param name="guidapp"></param>
        /// <param name="isofileinfo"></param>
        /// <param name="newfolder"></param>
        /// <returns></returns>
        public static string CreateIsoDir(string guidapp, IsoFilesView isofileinfo, string newfolder)
        {
            // Returns an empty string on success and Resources.FolderExist when the folder already
            // exists.
            var rootFolder = GetIsolatedStoreRootPath(guidapp);

            var remapp = CurrentDevice.GetApplication(new Guid(guidapp));
            var isofile = remapp.GetIsolatedStore();

            var target = string.Empty;
            if (!isofileinfo.IsRoot)
            {
                // Here the root prefix plus one backslash is removed, unlike in the other methods.
                // For a node named root + @"\\Docs", the target becomes @"\Docs", and then
                // @"\Docs\New" for newfolder "New".
                target = isofileinfo.FullName.Replace(rootFolder + "\\", "");
            }

            target = target + "\\" + newfolder;
            if (isofile.DirectoryExists(target))
            {
                return Resources.FolderExist;
            }
            isofile.CreateDirectory(target);
            return string.Empty;
        }

        /// <summary>
        /// Create a directory in Desktop
        /// </summary>
        /// <param name="guidapp"></param>
        /// <param name="rootTarget"></param>
        /// <param name="isofileinfo"></param>
        /// <param name="Filename"></param>
        /// <returns></returns>
        private static DirectoryInfo CreateDesktopSubdirectory(string guidapp, string rootTarget, IsoFilesView isofileinfo, string Filename)
        {
            // Rebuilds the node's store path as real folders under rootTarget and returns the
            // deepest one.
            var rootFolder = GetIsolatedStoreRootPath(guidapp);

            var subdirectoryname = isofileinfo.FullName.Replace(rootFolder, "");
            if (!string.IsNullOrEmpty(Filename))
            {
                // Removes the file name at the end of the path so only folders remain; an empty
                // name keeps the whole path.
                subdirectoryname = subdirectoryname.Substring(0, subdirectoryname.Length - Filename.Length);
            }
            // Empty entries are dropped, so leading, trailing or doubled backslashes create no
            // empty folder names; @"\\Shared\Media\" gives Shared and Media.
            var listfolders = subdirectoryname.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            var root = new DirectoryInfo(rootTarget);
            foreach (var folder in listfolders)
            {
                // A folder that already exists is entered as it is.
                root = root.CreateSubdirectory(folder);
            }

            // When the path has no folders, rootTarget itself is returned.
            return root;
        }

        /// <summary>
        /// Copiy isolated dir for desktop
        /// </summary>
        /// <param name="guidapp"></param>
        /// <param name="isofileinfo"></param>
        /// <param name="desktopTarget"></param>
        /// <param name="OnlySelected"></param>
        /// <param name="qtddir"></param>
        /// <param name="qtdfiles"></param>
        /// <returns></returns>
        public static string[] CopyIsoDir(string guidapp, IsoFilesView isofileinfo, string desktopTarget, bool OnlySelected, ref int qtddir, ref int qtdfiles)
        {
            // A root node copies straight into desktopTarget. Any other node first gets its full
            // path recreated there, its own folder included, because an empty file name is passed.
            var dirinfo = new DirectoryInfo(desktopTarget);

            if (!isofileinfo.IsRoot)
            {
                dirinfo = CreateDesktopSubdirectory(guidapp, desktopTarget, isofileinfo, "");
            }
            // Only the node's children are copied. The counters are added to, not reset, so the
            // caller sets their starting values; the result holds per-file error messages.
            return ExecuteCopyIsoDir(guidapp, isofileinfo.Files, dirinfo, OnlySelected, ref qtddir, ref qtdfiles);

        }

        /// <summary>
        /// Walks the node tree built by GetIsoFiles, creating local folders and downloading files.
        /// The app and its store are looked up again at each level.
        /// </summary>
        private static string[] ExecuteCopyIsoDir(string guidapp, IEnumerable<IsoFilesView> files, DirectoryInfo desktopTarget, bool OnlySelected, ref int qtddir, ref int qtdfiles)
        {
            // Handles the null Files that GetIsoDir gives for empty or unreadable folders.
            if (files == null)
            {
                return new string[0];
            }
            var remapp = CurrentDevice.GetApplication(new Guid(guidapp));
            var isofile = remapp.GetIsolatedStore();
            var rootFolder = GetIsolatedStoreRootPath(guidapp);
            var listReturn = new List<string>();
            foreach (var item in files)
            {
                if (item.IsDiretory)
                {
                    // With OnlySelected, an unselected folder is skipped with its whole subtree,
                    // even when children inside it are selected.
                    if (OnlySelected)
                    {
                        if (item.Seleted)
                        {
                            // Folder creation errors are not caught at any level, so one of them
                            // ends the whole copy.
                            var diritem = desktopTarget.CreateSubdirectory(item.Name);
                            qtddir += 1;
                            listReturn.AddRange(ExecuteCopyIsoDir(guidapp, item.Files, diritem, OnlySelected, ref qtddir, ref qtdfiles));
                        }
                    }
                    else
                    {
                        var diritem = desktopTarget.CreateSubdirectory(item.Name);
                        qtddir += 1;
                        listReturn.AddRange(ExecuteCopyIsoDir(guidapp, item.Files, diritem, OnlySelected, ref qtddir, ref qtdfiles));
                    }
                }
                else
                {
                    // A failed file adds a Resources.MsgErroFile message with its name and the
                    // error, and the loop goes on; the file counter counts only completed
                    // downloads.
                    try
                    {
                        var srcfile = item.FullName.Replace(rootFolder, "");
                        var destfile = Path.Combine(desktopTarget.FullName, item.Name);
                        if (OnlySelected)
                        {
                            if (item.Seleted)
                            {
                                isofile.ReceiveFile(srcfile, destfile, true);
                                qtdfiles += 1;
                            }
                        }
                        else
                        {
                            isofile.ReceiveFile(srcfile, destfile, true);
                            qtdfiles += 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        listReturn.Add(string.Format(Resources.MsgErroFile, item.Name, ex.Message));
                    }
                }
            }
            return listReturn.ToArray();
        }

        /// <summary>
        /// Deletes only files marked Seleted. Folders themselves are never deleted, and a folder or
        /// root node is entered only when it is selected.
        /// </summary>
        public static string[] deleteSelectedIsoDir(string guidapp, IEnumerable<IsoFilesView> files, ref int qtdfiles)
        {
            if (files == null)
            {
                return new string[0];
            }
            var remapp = CurrentDevice.GetApplication(new Guid(guidapp));
            var isofile = remapp.GetIsolatedStore();
            var rootFolder = GetIsolatedStoreRootPath(guidapp);
            var listReturn = new List<string>();
            foreach (var item in files)
            {
                if (item.IsDiretory || item.IsRoot)
                {
                    if (item.Seleted)
                    {
                        // Error messages from the subtree are merged into this level's list, and
                        // the counter is shared by ref across all levels.
                        listReturn.AddRange(deleteSelectedIsoDir(guidapp, item.Files, ref qtdfiles));
                    }
                }
                else
                {
                    try
                    {
                        if (item.Seleted)
                        {
                            var srcfile = item.FullName.Replace(rootFolder, "");
                            isofile.DeleteFile(srcfile);
                            qtdfiles += 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is recorded and the remaining items are still processed.
                        listReturn.Add(string.Format(Resources.MsgErroFile, item.Name, ex.Message));
                    }
                }
            }
            return listReturn.ToArray();
        }
    }
}
