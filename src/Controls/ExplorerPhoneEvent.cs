/*
 * Routed event arguments that bundle an IsoFilesView item, a command string and an app GUID. All
 * three come in through the constructor and can be reassigned afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.SmartDevice.Connectivity;
using WindowsPhoneToolbox.Util;

namespace WindowsPhoneToolbox.Controls
{
    public class ExplorerPhoneEvent : RoutedEventArgs
    {
        public string Command { get; set; }
        public IsoFilesView IsoFileInfo { get; set; }
        public string Guid { get; set; }
        
        public ExplorerPhoneEvent(IsoFilesView isoFileInfo, string command, string guid)
        {
            IsoFileInfo = isoFileInfo;
            Command = command;
            Guid = guid;
        }
    }
}
