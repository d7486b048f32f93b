/*
 * Manages the connection to a Windows Phone device from a user control. A connect button, a
 * disconnect button and a device combo box each disable the UI and queue the actual WPhoneDevice
 * work on the dispatcher at Background priority. The connect path goes through TryconnectCallBack,
 * or TargetConnectCallBack for a device chosen by name from outside. When a connection succeeds,
 * the callbacks fill the device info panel, set IsConnected and start a one-second timer that
 * watches for the device going away. Every connect or disconnect outcome bubbles up as a
 * ConnectPhoneEvent carrying true or false, and property changes are announced through
 * INotifyPropertyChanged for bindings.
 */
namespace WindowsPhoneToolbox.Controls {
    using Microsoft.SmartDevice.Connectivity;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Effects;
    using System.Windows.Threading;
    using WindowsPhoneToolbox.Util;

    /// <summary>
    /// Interaction logic for ConnectDeviceControl.xaml.
    /// </summary>
    public partial class ConnectDeviceControl : UserControl, INotifyPropertyChanged {
        /// <summary>
        /// Bubbling routed event registered under the name "ConnectCommand"; the callbacks raise it
        /// with a ConnectPhoneEvent whose flag is true after a successful connect and false after a
        /// disconnect.
        /// </summary>
        public static readonly RoutedEvent ActionEvent = EventManager.RegisterRoutedEvent(
            "ConnectCommand",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(ConnectDeviceControl));

        /// <summary>
        /// The _default device.
        /// </summary>
        private readonly Device _defaultDevice;

        /// <summary>
        /// The _timer.
        /// </summary>
        private readonly DispatcherTimer _timer;

        /// <summary>
        /// The _seletect device.
        /// </summary>
        private Device _seletectDevice;

        /// <summary>
        /// The _status.
        /// </summary>
        private string _status;

        /// <summary>
        /// The _is connected.
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// The _phone manufature.
        /// </summary>
        private string _phoneManufature;

        /// <summary>
        /// The _phone version.
        /// </summary>
        private string _phoneVersion;

        /// <summary>
        /// The property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Delegate shape for TargetConnectCallBack, so Dispatcher.BeginInvoke can carry the target
        /// device name through to args[0].
        /// </summary>
        delegate void TargetConnectCommandHandle(object[] args);

        /// <summary>
        /// CLR wrapper for ActionEvent, so XAML and code can attach handlers with the usual event
        /// syntax while routing stays with WPF.
        /// </summary>
        public event RoutedEventHandler ConnectCommand {
            add {
                AddHandler(ActionEvent, value);
            }
            remove {
                RemoveHandler(ActionEvent, value);
            }
        }

        /// <summary>
        /// The is in design mode static.
        /// </summary>
        private static bool IsInDesignModeStatic {
            get {
                // Reads the default metadata value of the designer's IsInDesignMode property; at
                // run time it is false, and design surfaces override it to true.
                var dpd = DependencyPropertyDescriptor.FromProperty(
                    DesignerProperties.IsInDesignModeProperty,
                    typeof(FrameworkElement));

                return (bool)dpd.Metadata.DefaultValue;
            }
        }

        /// <summary>
        /// The timer tick.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TimerTick(object sender, EventArgs e) {
            // Polls once a second and acts only when the device no longer validates while the
            // control still believes it is connected. The controls are locked and a disconnect is
            // queued. The timer is then stopped so it fires this once; a later successful connect
            // starts it again.
            if (!WPhoneDevice.ValidateConnected() && IsConnected) {
                Status = WindowsPhoneToolbox.Resources.WaitDisconnecting;
                this.Bntconnect.IsEnabled = false;
                this.BntDisconnect.IsEnabled = false;
                this.CboDevices.IsEnabled = false;
                // Background priority lets the pending "disconnecting" status and disabled buttons
                // render before the queued disconnect work runs.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(this.TryDisconnectCallBack));
                this._timer.Stop();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectDeviceControl" /> class.
        /// </summary>
        public ConnectDeviceControl() {
            this.InitializeComponent();
            // Starts with no selection and the disconnected layout, so buttons, error text and the
            // info panel begin in a known state before any device is loaded.
            this.CboDevices.SelectedIndex = -1;
            this.UiDisconnected();

            // In the designer the device layer is skipped and placeholder text is shown instead,
            // so the control can render without a phone.
            if (!IsInDesignModeStatic) {
                this._defaultDevice = WPhoneDevice.DefaultDevice();

                this.CboDevices.ItemsSource = WPhoneDevice.ListDevices();
                // Preselects the default device when it appears in the listed devices, so a plain
                // Connect click uses it.
                this.CboDevices.SelectedItem = this._defaultDevice;
            }
            else {
                this.PhoneManufature = "Phone Manufature";
                this.PhoneVersion = "Phone Version";
            }

            // The timer is created but not started; only a successful connect starts it.
            this._timer = new DispatcherTimer {
                Interval = TimeSpan.FromMilliseconds(1000)
            };

            this._timer.Tick += this.TimerTick;
        }

        #region General Method

        /// <summary>
        /// The target device.
        /// </summary>
        /// <param name="args">The target device.</param>
        private void TargetConnectCallBack(object[] args) {
            // The single argument is the device name passed in by TargetConnect.
            var targetDevice = (string)args[0];

            // Any existing connection is closed first. The flag remembers that, so a failed
            // reconnect can still report the disconnect.
            var dropped = WPhoneDevice.IsConnected;
            if (dropped) {
                WPhoneDevice.Disconnect();
                IsConnected = false;
            }

            var erro = string.Empty;
            // Matches devices by Name only, and both branches break, so only the first matching
            // device is ever tried. With no match, erro stays empty and the outcome falls to the
            // IsConnected check below.
            foreach (var dev in WPhoneDevice.AvaliableDevices.Where(dev => dev.Name == targetDevice))
            {
                this.CboDevices.SelectedItem = dev;
                if (WPhoneDevice.Connect(dev)) {
                    SeletectDevice = WPhoneDevice.CurrentDevice;
                    LoadDeviceInfo();
                    BntDisconnect.IsEnabled = true;
                    DeviceInfo.IsEnabled = true;
                    DeviceInfo.IsExpanded = true;
                    Status = Common.GetStatus();
                    IsConnected = true;
                    _timer.Start();
                    break;
                }
                else {
                    if (!string.IsNullOrEmpty(WPhoneDevice.Error))
                    {
                        erro += (dev.Name + " : " + WPhoneDevice.Error + "; ");
                    }
                    break;
                }

            }

            // The outcome comes from WPhoneDevice.IsConnected, not from the loop. UiDisconnected
            // clears MsgErro, so the error text has to be written after it. A connection dropped
            // above is then reported as a disconnect.
            if (WPhoneDevice.IsConnected == false) {
                UiDisconnected();
                this.MsgErro.Text = erro;
                this.MsgErro.Visibility = Visibility.Visible;
                if (dropped) {
                    // Failure raises a false event only when a live connection was dropped; a
                    // failed attempt from a disconnected state raises nothing.
                    ConnectPhoneEvent ev = new ConnectPhoneEvent(false) { RoutedEvent = ActionEvent };
                    // Launches the event
                    RaiseEvent(ev);
                }
            }
            else {
                // Re-selects the connected device in the combo box, since it is the device the
                // connection layer reports as current.
                this.CboDevices.SelectedItem = WPhoneDevice.CurrentDevice;
                var connectPhoneCommand = ActionEvent;
                if (connectPhoneCommand != null) {
                    ConnectPhoneEvent ev = new ConnectPhoneEvent(true) { RoutedEvent = connectPhoneCommand };
                    // Launches the event
                    RaiseEvent(ev);
                }
            }

        }


        /// <summary>
        /// The ui disconnected.
        /// </summary>
        private void UiDisconnected() {
            // Puts every view field back to the disconnected state and refreshes Status from
            // Common.GetStatus. IsConnected is cleared last, which also refreshes the effect
            // properties bound to it. It is used by the constructor, by failed connects and by
            // disconnects.
            this.SeletectDevice = null;
            this.CboDevices.IsEnabled = true;
            this.Bntconnect.IsEnabled = true;
            this.BntDisconnect.IsEnabled = false;
            this.MsgErro.Text = string.Empty;
            this.MsgErro.Visibility = Visibility.Hidden;
            this.DeviceInfo.IsExpanded = false;
            this.DeviceInfo.IsEnabled = false;
            this.PhoneManufature = string.Empty;
            this.PhoneVersion = string.Empty;
            this.Status = Common.GetStatus();
            this.IsConnected = false;
        }

        private void TryDisconnectCallBack() {
            // The UI is reset and a false event is raised whether or not anything was connected.
            WPhoneDevice.Disconnect();
            UiDisconnected();

            var connectPhoneCommand = ActionEvent;
            if (connectPhoneCommand != null) {
                ConnectPhoneEvent ev = new ConnectPhoneEvent(false) { RoutedEvent = connectPhoneCommand };
                // Launches the event
                RaiseEvent(ev);
            }
        }

        /// <summary>
        /// The try connect call back.
        /// </summary>
        private void TryconnectCallBack() {
            // Connects to whatever device is selected in the combo box. On success the panel,
            // status and IsConnected are updated before the true event is raised, so handlers see
            // the connected state.
            if (WPhoneDevice.Connect((Device)this.CboDevices.SelectedItem)) {
                this.SeletectDevice = WPhoneDevice.CurrentDevice;
                LoadDeviceInfo();
                this.DeviceInfo.IsEnabled = true;
                this.DeviceInfo.IsExpanded = true;
                this.Status = Common.GetStatus();
                this.IsConnected = true;
                this.BntDisconnect.IsEnabled = true;
                // Starts the watch timer that TimerTick uses to detect a lost device.
                this._timer.Start();

                var connectPhoneCommand = ActionEvent;
                if (connectPhoneCommand != null) {
                    ConnectPhoneEvent ev = new ConnectPhoneEvent(true) { RoutedEvent = connectPhoneCommand };
                    // Launches the event
                    RaiseEvent(ev);
                }
            }
            else {
                // UiDisconnected clears MsgErro, so the connection layer's error text is set after
                // it.
                UiDisconnected();
                this.MsgErro.Text = WPhoneDevice.Error;
                this.MsgErro.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The bntconnect click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void BntconnectClick(object sender, RoutedEventArgs e) {
            // Hides any earlier error, shows the waiting status and locks the controls; the
            // connect itself runs later on the dispatcher at Background priority, after this click
            // returns.
            MsgErro.Text = string.Empty;
            MsgErro.Visibility = Visibility.Hidden;
            Status = WindowsPhoneToolbox.Resources.WaitConnecting;
            Bntconnect.IsEnabled = false;
            CboDevices.IsEnabled = false;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(this.TryconnectCallBack));
        }

        /// <summary>
        /// The load device info.
        /// </summary>
        private void LoadDeviceInfo() {
            // Requires a live connection, because it reads CurrentDevice and SystemInfo directly.
            this.DevInfoPlataform.Text = WPhoneDevice.CurrentDevice.Platform.Name;
            this.DevInfoBuild.Text = WPhoneDevice.SystemInfo.OSBuildNo.ToString(CultureInfo.InvariantCulture);
            // Only the major and minor numbers are shown; for example, a major of 7 and a minor of
            // 10 give "7.10".
            this.DevInfoVersion.Text =
                new Version(WPhoneDevice.SystemInfo.OSMajor, WPhoneDevice.SystemInfo.OSMinor).ToString();
            this.DevInfoAchiteture.Text = WPhoneDevice.SystemInfo.ProcessorArchitecture + " " +
                                          WPhoneDevice.SystemInfo.InstructionSet + " " +
                                          WPhoneDevice.SystemInfo.NumberOfProcessors.ToString(CultureInfo.InvariantCulture) +
                                          WindowsPhoneToolbox.Resources.Processor;
            this.DevInfoAvalMemory.Text =
                WPhoneDevice.SystemInfo.AvailPhys.ToString(CultureInfo.InvariantCulture);
            this.DevInfoTotMemory.Text = WPhoneDevice.SystemInfo.TotalPhys.ToString(CultureInfo.InvariantCulture);
            PhoneManufature = WPhoneDevice.CurrentDevice.Name;
            // PhoneVersion reuses the formatted version text, so both displays stay the same.
            PhoneVersion = DevInfoVersion.Text;
        }

        /// <summary>
        /// The bnt disconnect click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void BntDisconnectClick(object sender, RoutedEventArgs e) {
            // Locks the controls before queuing the disconnect, so the user cannot start a connect
            // while it is pending.
            Status = WindowsPhoneToolbox.Resources.WaitDisconnecting;
            Bntconnect.IsEnabled = false;
            BntDisconnect.IsEnabled = false;
            CboDevices.IsEnabled = false;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(this.TryDisconnectCallBack));
        }
        #endregion General Method

        #region Public Properties

        /// <summary>
        /// Gets or sets the seletect device.
        /// </summary>
        public Device SeletectDevice {
            get {
                return this._seletectDevice;
            }

            // Unlike the other setters, this one raises a notification even when the value is
            // unchanged.
            private set {
                this._seletectDevice = value;
                this.NotifyPropertyChanged("SeletectDevice");
            }
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public string Status {
            get {
                return this._status;
            }

            private set {
                if (this._status != value) {
                    this._status = value;
                    this.NotifyPropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is connected.
        /// </summary>
        public bool IsConnected {
            get {
                return this._isConnected;
            }

            // A change also notifies MenuEfect and MenuEfectEmulator, because bindings read those
            // values from IsConnected and would otherwise keep stale values.
            private set {
                if (this._isConnected != value) {
                    this._isConnected = value;
                    this.NotifyPropertyChanged("IsConnected");
                    this.NotifyPropertyChanged("MenuEfect");
                    this.NotifyPropertyChanged("MenuEfectEmulator");
                }
            }
        }

        /// <summary>
        /// Gets the menu efect.
        /// </summary>
        public Effect MenuEfect {
            get {
                // No effect while connected. When disconnected, each read builds a new bloom
                // effect with fixed settings.
                if (IsConnected) {
                    return null;
                }

                return new Microsoft.Expression.Media.Effects.BloomEffect {
                    BloomSaturation = 0.01,
                    BaseIntensity = 0.16,
                    BloomIntensity = 0.45
                };
            }
        }

        /// <summary>
        /// Gets or sets the phone manufature.
        /// </summary>
        public string PhoneManufature {
            get {
                return this._phoneManufature;
            }

            private set {
                if (this._phoneManufature != value) {
                    this._phoneManufature = value;
                    this.NotifyPropertyChanged("PhoneManufature");
                }
            }
        }

        /// <summary>
        /// Gets or sets the phone version.
        /// </summary>
        public string PhoneVersion {
            get {
                return this._phoneVersion;
            }

            private set {
                if (this._phoneVersion != value) {
                    this._phoneVersion = value;
                    this.NotifyPropertyChanged("PhoneVersion");
                }
            }
        }

        /// <summary>
        /// The target connect.
        /// </summary>
        /// <param name="targetDevice">
        /// The target device.
        /// </param>
        public void TargetConnect(string targetDevice)
        {
            // Public entry for connecting to a device by name. It clears the error and locks the
            // controls like the Connect button, then queues TargetConnectCallBack with the name as
            // its only argument.
            MsgErro.Text = string.Empty;
            MsgErro.Visibility = Visibility.Hidden;
            Status = WindowsPhoneToolbox.Resources.WaitTtryConnecting;
            Bntconnect.IsEnabled = false;
            CboDevices.IsEnabled = false;
            var parameteres = new List<object> { targetDevice };
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new TargetConnectCommandHandle(this.TargetConnectCallBack), parameteres.ToArray());
        }
        /// <summary>
        /// The notify property changed.
        /// </summary>
        /// <param name="property">
        /// The property.
        /// </param>
        private void NotifyPropertyChanged(string property) {
            // The null check skips raising the event when nothing has subscribed; this control is
            // always given as the sender.
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
