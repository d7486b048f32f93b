/*
 * Routed event arguments that carry one connection flag, set through the constructor and still
 * settable afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.SmartDevice.Connectivity;

namespace WindowsPhoneToolbox.Controls
{
    public class ConnectPhoneEvent : RoutedEventArgs
    {
        public bool IsConnected { get; set; }

        public ConnectPhoneEvent(bool isconnected)
        {
            IsConnected = isconnected;
        }
    }
}
