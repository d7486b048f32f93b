/*
 * Opens a XAP package as a zip archive and reads its WMAppManifest.xml during construction, so the
 * app's details are available as properties right away. The constructor checks that the file
 * exists, then ReadManifest pulls the manifest out through GetFileStreamFromXap and parses it with
 * XPath. As a side effect, constructing the object registers the app's GUID and title in the
 * shared WpIsolateSaveData store.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using WindowsPhoneToolbox.Util;

namespace WindowsPhoneToolbox.Util
{
    public class XapFile
    {
        readonly string _filePath;

        public string Guid { get; private set; }
        public string Title { get; private set; }
        public string Author { get; private set; }
        public string Genre { get; private set; }
        public string Version { get; private set; }
        public string Icon { get; private set; }

        public XapFile(string file)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(file);
            }

            _filePath = file;
            ReadManifest();
        }

        private void ReadManifest()
        {
            using (var manifestStream = GetFileStreamFromXap("WMAppManifest.xml"))
            {
                var dep = new WpDeployApplication();
                var doc = new XPathDocument(manifestStream);
                var appInfo = doc.CreateNavigator().SelectSingleNode("//App");

                // Without an App element, every property stays null and nothing is registered.
                if (appInfo != null)
                {
                    // Braces are stripped, so a ProductID of "{AB-12}" is stored as "AB-12".
                    Guid = appInfo.GetAttribute("ProductID", string.Empty).Replace("{", "").Replace("}", "");
                    Title = appInfo.GetAttribute("Title",string.Empty);
                    Author = appInfo.GetAttribute("Author",string.Empty);
                    Genre = appInfo.GetAttribute("Genre",string.Empty);
                    Version = appInfo.GetAttribute("Version",string.Empty);
                    var ipath = appInfo.SelectSingleNode("//App//IconPath");

                    if (ipath != null)
                    {
                        Icon = ipath.ToString();                        
                    }

                    dep.Guid = Guid;
                    dep.Title = Title;
                    dep.RenameTitle = string.Empty;

                    WpIsolateSaveData.Current.AddData(dep);
                }
            }
        }

        /// <summary>
        /// Matches entries by file name alone, ignoring folders. If several entries match, each new
        /// stream replaces the previous one, so the last match wins; if none match, the method
        /// returns null. The stream is rewound so the parser reads from the start.
        /// </summary>
        private Stream GetFileStreamFromXap(string file)
        {
            MemoryStream myStream = null;

            using (var zip = ZipStorer.Open(_filePath, FileAccess.Read))
            {
                var dir = zip.ReadCentralDir();

                foreach (var zfe in dir.Where(entry => Path.GetFileName(entry.FilenameInZip) == file))
                {
                    myStream = new MemoryStream(2048);
                    zip.ExtractFile(zfe, myStream);
                    myStream.Seek(0, SeekOrigin.Begin);
                }
            }

            return myStream;
        }
    }
}
