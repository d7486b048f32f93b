/*
 * Read-only routed event arguments that describe one XAP deployment request. They carry the
 * package path, the same manifest fields XapFile exposes (GUID, title, author, genre, version,
 * icon), and flags for a new deploy and for launching afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.SmartDevice.Connectivity;
using WindowsPhoneToolbox.Util;
using Button = System.Windows.Controls.Button;

namespace WindowsPhoneToolbox.Controls
{
    public class UploadPhoneEvent : RoutedEventArgs
    {
        public string Filexap { get; private set; }
        public string Guid { get; private set; }
        public string Title { get; private set; }
        public string Author { get; private set; }
        public string Genre { get; private set; }
        public string Version { get; private set; }
        public string Icon { get; private set; }
        public bool NewDeploy { get; private set; }
        public bool LaunchAfter { get; private set; }

        /// <summary>
        /// The argument order differs from the property order: the two flags come first, then the
        /// path, then the manifest fields.
        /// </summary>
        public UploadPhoneEvent(bool newdeploy, bool launchAfter, string filexap, string guid, string title, string author, string genre, string version, string icon)
        {
            NewDeploy = newdeploy;
            LaunchAfter = launchAfter;
            Filexap = filexap;
            Guid = guid;
            Title = title;
            Author = author;
            Genre = genre;
            Version = version;
            Icon = icon;
        }
    }
}
