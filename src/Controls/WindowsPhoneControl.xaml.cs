/*
 * Hosts a phone-management screen built from panels that replace one another, and turns the
 * commands those panels raise into device operations. Each ShowPanel method called with true hides
 * the other panels, and this never loops back, because the false path of each one only sets its
 * own visibility. A command handler checks that WPhoneDevice.CurrentDevice is connected and asks
 * its questions. It then stores the current status text in CelPhoneMsg.Tag, shows a wait text and
 * queues a worker with Dispatcher.BeginInvoke at Background priority. Background runs below
 * Render, so the wait text is drawn before the blocking device call starts. Each worker restores
 * the status text from Tag and the cursor it saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.SmartDevice.Connectivity;
using Microsoft.Win32;
using WindowsPhoneToolbox.Util;
using Colors = System.Windows.Media.Colors;
using MessageBox = System.Windows.MessageBox;
using Resources = WindowsPhoneToolbox.Resources;
using UserControl = System.Windows.Controls.UserControl;
using WpDeployApplication = WindowsPhoneToolbox.Util.WpDeployApplication;

namespace WindowsPhoneToolbox.Controls
{
    /// <summary>
    ///   Interaction logic for WindowsPhoneControl.xaml
    /// </summary>
    public partial class WindowsPhoneControl : UserControl
    {
        /// <summary>
        /// Fixed opaque green used in two places: as the bar colour whenever AnimateColor is off,
        /// and as the default EndColor that the constructor sets.
        /// </summary>
        private static readonly Color BrightGreen = Color.FromArgb(255, 1, 211, 40);

        /// <summary>
        /// Colour the bar takes at a Value of 0 when AnimateColor is on; the constructor sets it to
        /// blue.
        /// </summary>
        public Color StartColor { get; set; }

        /// <summary>
        /// Colour the bar takes at a Value of 1 when AnimateColor is on; the constructor sets it to
        /// BrightGreen.
        /// </summary>
        public Color EndColor { get; set; }

        /// <summary>
        /// Backing flag for AnimateColor; the Value setter reads it through the property to choose
        /// how the bar is coloured.
        /// </summary>
        private bool _animateColor;

        /// <summary>
        /// Switches between the blended bar colour and the fixed green, and keeps a drop shadow on
        /// the bar only while blending is on.
        /// </summary>
        public bool AnimateColor
        {
            get { return _animateColor; }
            set
            {
                _animateColor = value;
                // The effect changes only when the state flips, so setting true twice keeps the
                // same DropShadowEffect instance, and setting false twice leaves the effect null.
                if(_animateColor && BuildProgressBar.Effect == null)
                    BuildProgressBar.Effect = new DropShadowEffect();
                else if(!_animateColor && BuildProgressBar.Effect != null)
                    BuildProgressBar.Effect = null;
            }
        }

        /// <summary>
        /// Gets and sets the progress bar value, and recolours the bar on every set before the new
        /// value is stored.
        /// </summary>
        public double Value
        {
            get { return BuildProgressBar.Value; }
            set
            {
                // The raw value is the blend fraction with no scaling, so the colour walks from
                // StartColor to EndColor as the value goes from 0 to 1. With AnimateColor off,
                // every value gives BrightGreen.
                if(AnimateColor)
                    BuildProgressBar.Foreground = new SolidColorBrush(Lerp(StartColor, EndColor, value));
                else
                    BuildProgressBar.Foreground = new SolidColorBrush(BrightGreen);
                // The foreground is assigned first, so the bar is never shown at the new value
                // with the colour of the old one.
                BuildProgressBar.Value = value;
            }
        }

        /// <summary>
        /// Passes straight through to the text block shown with the progress bar; it holds no copy
        /// of its own.
        /// </summary>
        public string Text
        {
            get { return barText.Text; }
            set { barText.Text = value; }
        }

        /// <summary>
        /// Reads the default value registered for the design-mode property on FrameworkElement
        /// rather than any element's own value, so the check needs no instance and can run from the
        /// constructor.
        /// </summary>
        private static bool IsInDesignModeStatic {
            get
            {
                // The metadata default is boxed, so it is unboxed to bool here; the design-mode
                // property is a bool, so the cast matches its type.
                return (bool)DependencyPropertyDescriptor
                    .FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement))
                    .Metadata.DefaultValue;
            }
        }

        /// <summary>
        /// Puts the control in its start state: an empty, zeroed bar and only the phone grid
        /// visible. It returns at once in the designer, so none of this runs there.
        /// </summary>
        private void InitializeRuntime()
        {
            // In the designer the panels keep whatever the markup gives them, because nothing
            // below this point runs.
            if (IsInDesignModeStatic)
            {
                return;
            }
            // Writes to barText and BuildProgressBar directly rather than through Text and Value,
            // so the bar colour is not set here.
            barText.Text = "";
            BuildProgressBar.Value = 0;
            // These calls use false, which only collapses each panel without cascading. The
            // welcome panel is left as the markup sets it.
            ShowPanelConnect(false);
            ShowPanelBuild(false);
            // The phone grid is the only panel made visible at start.
            ShowPanelPhone(true);
            ShowPanelApps(false);
            ShowPanelDeploy(false);
            ShowPanelExplorer(false);
            ShowPanelManifestEdit(false);

        }

        /// <summary>
        /// Blends each ARGB channel on its own as first + (second - first) * percentage, and the
        /// byte cast drops the fraction.
        /// </summary>
        private Color Lerp(Color first, Color second, double percentage)
        {
            // Worked example, blue (255,0,0,255) towards BrightGreen (255,1,211,40) at 0.5: A
            // stays 255; R is 0.5, cut to 0; G is 105.5, cut to 105; B is 255 - 107.5 = 147.5, cut
            // to 147; the result is (255,0,105,147).
            var a = (byte)((second.A - first.A) * percentage + first.A);
            var r = (byte)((second.R - first.R) * percentage + first.R);
            var g = (byte)((second.G - first.G) * percentage + first.G);
            var b = (byte)((second.B - first.B) * percentage + first.B);

            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// InitializeComponent must run before InitializeRuntime, because the latter uses the named
        /// elements that the markup creates.
        /// </summary>
        public WindowsPhoneControl()
        {
            // Builds the elements declared in the markup; every named field used below is null
            // until this returns.
            InitializeComponent();
            InitializeRuntime();
            // The colours are set after InitializeRuntime. This is harmless, because
            // InitializeRuntime writes BuildProgressBar.Value directly and never reads them.
            StartColor = Colors.Blue;
            EndColor = BrightGreen;
        }

        /// <summary>
        /// Shorthand that shows the welcome panel.
        /// </summary>
        public void ShowPanelWelcome() { ShowPanelWelcome(true); }

        /// <summary>
        /// With true, hides the connect, apps, deploy, explorer and manifest panels, then asks
        /// Welcome to show itself. With false, only Welcome is hidden. The phone grid and the build
        /// grid are not touched either way.
        /// </summary>
        public void ShowPanelWelcome(bool show)
        {
            if(show) 
            {
                ShowPanelConnect(false);
                ShowPanelApps(false);
                ShowPanelDeploy(false);
                ShowPanelExplorer(false);
                ShowPanelManifestEdit(false);
                // Welcome is shown last, after every other panel has been collapsed.
                Welcome.Show();
            }
            else
                Welcome.Hide();
        }

        /// <summary>
        /// Hands the seconds to Welcome.ShowTimer and changes no other panel's visibility.
        /// </summary>
        public void ShowPanelWelcomeTimer(int seconds)
        {
            Welcome.ShowTimer(seconds);
        }

        /// <summary>
        /// Shorthand that shows the manifest editor.
        /// </summary>
        public void ShowPanelManifestEdit() { ShowPanelManifestEdit(true); }

        /// <summary>
        /// Shows or hides the manifest editor; showing it first collapses the connect, apps,
        /// deploy, explorer and welcome panels. PanelConnectConnectCommand checks this panel's
        /// visibility to decide whether a disconnect may switch to the connect panel.
        /// </summary>
        public void ShowPanelManifestEdit(bool show)
        {
            if (show)
            {
                ShowPanelConnect(false);
                ShowPanelApps(false);
                ShowPanelDeploy(false);
                ShowPanelExplorer(false);
                ShowPanelWelcome(false);
            }

            // Collapsed rather than Hidden, so the hidden panel takes no layout space.
            PanelEditManifest.Visibility = (show) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shorthand that shows the file explorer panel.
        /// </summary>
        public void ShowPanelExplorer() { ShowPanelExplorer(true); }

        /// <summary>
        /// Shows or hides the isolated-storage explorer; showing it collapses the connect, apps,
        /// deploy, manifest and welcome panels first.
        /// </summary>
        public void ShowPanelExplorer(bool show)
        {
            if (show)
            {
                ShowPanelConnect(false);
                ShowPanelApps(false);
                ShowPanelDeploy(false);
                ShowPanelManifestEdit(false);
                ShowPanelWelcome(false);
            }
            PanelExplorer.Visibility = (show) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shorthand that shows the connect panel.
        /// </summary>
        public void ShowPanelConnect() { ShowPanelConnect(true); }

        /// <summary>
        /// Showing the connect panel also makes the phone grid visible, and it collapses the apps,
        /// deploy, explorer, manifest and welcome panels.
        /// </summary>
        public void ShowPanelConnect(bool show)
        {
            if (show)
            {
                // Uses the true overload, so the phone grid reappears if ShowPanelBuild had
                // collapsed it.
                ShowPanelPhone();
                ShowPanelApps(false);
                ShowPanelDeploy(false);
                ShowPanelExplorer(false);
                ShowPanelManifestEdit(false);
                ShowPanelWelcome(false);
            }

            PanelConnect.Visibility = (show) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shorthand that shows the build grid.
        /// </summary>
        public void ShowPanelBuild() { ShowPanelBuild(true); }

        /// <summary>
        /// This method collapses the phone grid along with every other panel, so the build grid
        /// shows alone. No other ShowPanel method hides the build grid; only InitializeRuntime
        /// does, so leaving the build view needs a ShowPanelBuild(false) call as well.
        /// </summary>
        public void ShowPanelBuild(bool show)
        {
            if (show)
            {
                ShowPanelPhone(false);
                ShowPanelApps(false);
                ShowPanelDeploy(false);
                ShowPanelExplorer(false);
                ShowPanelConnect(false);
                ShowPanelManifestEdit(false);
                ShowPanelWelcome(false);
            }

            // The build grid shares the Collapsed convention with the other panels.
            gridbuild.Visibility = (show) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shorthand that shows the phone grid.
        /// </summary>
        public void ShowPanelPhone() { ShowPanelPhone(true); }

        /// <summary>
        /// Reads an app manifest, remembers its product id and title, then either starts a
        /// connection to the named target or, when already connected, opens the apps lists. A null
        /// or empty path does nothing at all, not even a connection attempt. Any failure while
        /// reading the file or showing the panels ends in one message box.
        /// </summary>
        public void TargetConnect(string fileManifest, string targetDevice) 
        {
            if(!String.IsNullOrEmpty(fileManifest))
            {
                try
                {
                    // The XPathDocument is a read-only in-memory copy, so the reader can be closed
                    // as soon as it is built.
                    System.Xml.XPath.XPathDocument doc;
                    // DTDs are skipped and no resolver is set, so the parser loads no external
                    // entity or schema while reading the file.
                    var settings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore, XmlResolver = null };
                    using (var reader = System.Xml.XmlReader.Create(fileManifest, settings))
                    {
                        doc = new System.Xml.XPath.XPathDocument(reader);
                    }
                    var nav = doc.CreateNavigator();
                    // The path //App matches at any depth and returns the first match in document
                    // order. If the file has no App element, nothing is recorded, but the
                    // connection logic below still runs.
                    var node = nav.SelectSingleNode("//App");

                    if (node != null)
                    {
                        // The braces are stripped from ProductID, so a value such as {abc} is
                        // stored as abc. The bare form is the key that AliasApp later compares
                        // with List.Find.
                        var wd = new WpDeployApplication
                            {
                                Guid = node.GetAttribute("ProductID", string.Empty).Replace("{", "").Replace("}", ""),
                                Title = node.GetAttribute("Title", string.Empty),
                                RenameTitle = string.Empty
                            };


                        // The entry is added to the shared saved-data object but is not written
                        // out here; AliasApp is the place in this control that calls Save.
                        Util.WpIsolateSaveData.Current.AddData( wd);
                    }

                    // When the device is not connected yet, the connect panel is shown before
                    // PanelConnect.TargetConnect is called, so the connection progress happens on
                    // a visible panel.
                    if (!PanelConnect.IsConnected)
                    {
                        ShowPanelConnect();
                        PanelConnect.TargetConnect(targetDevice);
                    }
                    else
                    {
                        ShowPanelApps();
                    }
                }
                catch (Exception err)
                {
                    // Only ErrReadindManifFile and the exception text are shown, so the cause is
                    // whatever err.Message says; the display state stays as it was when the
                    // failure happened.
                    MessageBox.Show(WindowsPhoneToolbox.Resources.ErrReadindManifFile + " " + err.Message, WindowsPhoneToolbox.Resources.TitleWindows);
                }
            }

        }

        /// <summary>
        /// Toggles only the phone grid. Unlike the other ShowPanel methods, it never hides other
        /// panels, because this grid is shown next to them.
        /// </summary>
        public void ShowPanelPhone(bool show)
        {
            // cell phon grid
            gridCell.Visibility = (show) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shorthand that shows and reloads the three application lists.
        /// </summary>
        public void ShowPanelApps() { ShowPanelApps(true); }

        /// <summary>
        /// With true, collapses the other panels and reloads the installed, core and settings lists
        /// synchronously under a wait cursor. With false, it only collapses the three lists.
        /// PanelExplorerCommand's Remove case calls this before it queues the uninstall, so the
        /// reload runs before the uninstall does.
        /// </summary>
        public void ShowPanelApps(bool show)
        {
            if (show)
            {
                ShowPanelConnect(false);
                ShowPanelDeploy(false);
                ShowPanelExplorer(false);
                ShowPanelManifestEdit(false);
                ShowPanelWelcome(false);

                // The previous cursor is restored when all three lists load, and in the catch
                // before the message is shown.
                Cursor cur = Cursor;
                try
                {
                    Cursor = Cursors.Wait;
                    // The loads run in order. If one throws, the lists after it keep whatever they
                    // held before, while the ones already assigned show fresh data.
                    PanelAppsInst.RemoteApplications = Util.WPhoneDevice.ListApplicationsInstalled();
                    PanelAppsCore.RemoteApplications = Util.WPhoneDevice.ListApplicationsCore();
                    PanelPhoneSettings.RemoteApplications = Util.WPhoneDevice.ListSettingsCore();
                    Cursor = cur;
                }
                catch (Exception err)
                {
                    Cursor = cur;
                    MessageBox.Show("Show/Resfreh Error : " + err.Message, WindowsPhoneToolbox.Resources.TitleWindows);
                }

                // The expansion states are set even after a failed load, so the installed list is
                // always the open one.
                PanelAppsInst.Expanded = true;
                PanelAppsCore.Expanded = false;
                PanelPhoneSettings.Expanded = false;
           }

            // The three lists share one visibility, so they always appear and disappear together.
            PanelAppsInst.Visibility = (show) ? Visibility.Visible : Visibility.Collapsed;
            PanelAppsCore.Visibility = (show) ? Visibility.Visible : Visibility.Collapsed;
            PanelPhoneSettings.Visibility = (show) ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ShowPanelDeploy() { ShowPanelDeploy(true); }

        public void ShowPanelDeploy(bool show)
        {
            if (show)
            {
                ShowPanelConnect(false);
                ShowPanelApps(false);
                ShowPanelExplorer(false);
                ShowPanelManifestEdit(false);
                ShowPanelWelcome(false);
            }

            PanelDeploy.Visibility = (show) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Menu handler that opens the manifest editor.
        /// </summary>
        private void ManifestEditClick(object sender, RoutedEventArgs e)
        {
            ShowPanelManifestEdit();
        }

        /// <summary>
        /// Menu handler that shows and reloads the application lists on each click.
        /// </summary>
        private void PhoAppsMenuClick(object sender, RoutedEventArgs e)
        {
            ShowPanelApps();
           
        }

        /// <summary>
        /// Menu handler that opens the deploy panel.
        /// </summary>
        private void XapDeployMenuClick(object sender, RoutedEventArgs e)
        {
            ShowPanelDeploy();
        }

        /// <summary>
        /// Menu handler that opens the connect panel.
        /// </summary>
        private void ConnectMenuClick(object sender, RoutedEventArgs e)
        {
            ShowPanelConnect();
        }

        /// <summary>
        /// Runs when the connect panel reports a change in connection state; the event args must
        /// really be a ConnectPhoneEvent, or the cast throws. On connect, it opens the device
        /// details and refreshes the status line. On disconnect, it drops all three lists and
        /// refreshes the status.
        /// </summary>
        private void PanelConnectConnectCommand(object sender, RoutedEventArgs e)
        {
            bool isconnect = ((ConnectPhoneEvent)e).IsConnected;

            if (isconnect)
            {
                PanelConnect.DeviceInfo.IsExpanded = true;
                CelPhoneMsg.Text = Util.Common.GetStatus(); 
            }
            else
            {
                PanelConnect.DeviceInfo.IsExpanded = false;

                // All three lists are cleared, so no data from the lost device stays on screen.
                PanelAppsCore.RemoteApplications = null;
                PanelAppsInst.RemoteApplications = null;
                PanelPhoneSettings.RemoteApplications = null;

                CelPhoneMsg.Text = Util.Common.GetStatus();

                // A disconnect switches to the connect panel only when the manifest editor is not
                // visible, so a user editing a manifest stays in the editor.
                if (PanelEditManifest.Visibility != Visibility.Visible)
                {
                    ShowPanelConnect();
                }
            }
        }

    
        /// <summary>
        /// Typed delegate so that Dispatcher.BeginInvoke can queue an app worker with its single
        /// AppPhoneEvent argument.
        /// </summary>
        private delegate void EventAppHandle(AppPhoneEvent arg);

        /// <summary>
        /// Typed delegate that queues NewDeploy or UpdDeploy with the UploadPhoneEvent that started
        /// the upload.
        /// </summary>
        private delegate void UploadAppHandle(UploadPhoneEvent arg);

        /// <summary>
        /// Handles launch, explorer, uninstall and rename requests raised by the application lists;
        /// e must be an AppPhoneEvent. Every action that reaches a worker first saves the status
        /// text in Tag, because the worker restores it from there. Any action value other than
        /// these four throws.
        /// </summary>
        private void PanelActionCommand(object sender, RoutedEventArgs e)
        {
            AppPhoneEvent action = (AppPhoneEvent)e;

            // The device may have dropped since the list was loaded, so nothing is queued against
            // a missing or disconnected device.
            if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
            {
                MessageBox.Show( WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            switch (action.Action)
            {
                case AppPhoneAction.Launch:

                    // The current status text is kept in Tag before it is overwritten; LaunchApp
                    // puts it back when it finishes.
                    CelPhoneMsg.Tag = CelPhoneMsg.Text;
                    CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitLaunch;
                    // Background priority lets the wait text render before LaunchApp blocks the UI
                    // thread with the device call.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventAppHandle(this.LaunchApp), action);
                    break;

                case AppPhoneAction.Explorer:
                    CelPhoneMsg.Tag = CelPhoneMsg.Text;
                    CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitReadFiles;
                    // The explorer panel is shown at once, and its contents load later in
                    // UpdateIsoFilesControl.
                    ShowPanelExplorer();       
                    // Only the Guid of this new event is used; UpdateIsoFilesControl ignores its
                    // action and name, so the Launch value here has no effect.
                    var args = new AppPhoneEvent(AppPhoneAction.Launch, string.Empty, action.Guid, string.Empty);
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventAppHandle(this.UpdateIsoFilesControl), args);
                    break;

                case AppPhoneAction.Uninstall:

                    // The confirmation names the application by action.Name, placed into the
                    // QUinstall format.
                    var resulQ = MessageBox.Show(string.Format(WindowsPhoneToolbox.Resources.QUinstall, action.Name), WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (resulQ == MessageBoxResult.Yes)
                    {
                        // The connection is checked again, because the device may have dropped
                        // while the modal question was open.
                        if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                        {
                            MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        CelPhoneMsg.Tag = CelPhoneMsg.Text;
                        CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitUinstall;
                        // The installed list stays disabled until UninstallApp turns it back on,
                        // whether the uninstall works or fails.
                        PanelAppsInst.expAppIns.IsEnabled = false;
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventAppHandle(this.UninstallApp), action);
                    }

                    break;

                case AppPhoneAction.RenameCache:
                    string data = string.Empty;
                    // The entered alias comes back through the ref argument. An empty alias is not
                    // rejected here; it is stored as entered.
                    var result = InputBoxControl.InputBox(WindowsPhoneToolbox.Resources.TitleWindows, WindowsPhoneToolbox.Resources.NewAlias, ref data);
                    if(result == System.Windows.Forms.DialogResult.OK)
                    {
                        if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                        {
                            MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        CelPhoneMsg.Tag = CelPhoneMsg.Text;
                        CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitAlias;
                        PanelAppsInst.expAppIns.IsEnabled = false;
                        // The alias travels to AliasApp on the same event object that raised the
                        // request.
                        action.Alias = data;
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventAppHandle(this.AliasApp), action);
                    }

                    break;
                default:
                  // Any action value outside the four handled ones throws, so a new AppPhoneAction
                  // value needs a case here.
                  throw new ArgumentOutOfRangeException();
            }

        }

        /// <summary>
        /// Launches the application whose id is in arg.Guid and brings the device to the
        /// foreground. A malformed id makes the Guid constructor throw, which lands in the catch.
        /// It is queued both from the apps lists and from the explorer, which is why it re-enables
        /// the explorer tree at the end.
        /// </summary>
        private void LaunchApp(AppPhoneEvent arg)
        {

            Cursor cur = Cursor;
            try
            {
                Cursor = Cursors.Wait;
                // GetApplication is handed a parsed Guid, so the id string must be in a form that
                // the Guid constructor accepts.
                WPhoneDevice.CurrentDevice.GetApplication(new Guid(arg.Guid)).Launch();
                WPhoneDevice.CurrentDevice.Activate();
                Cursor = cur;
            }
            catch (Exception err)
            {
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.LaunchError + err.Message, WindowsPhoneToolbox.Resources.TitleWindows);
            }
            // Tag holds the text saved by the handler that queued this worker; the restore runs
            // after both success and failure.
            CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString(); 
            // Turns the explorer tree back on, since the explorer Launch command disables it
            // before queuing this worker.
            PanelExplorer.TreeView.IsEnabled = true;
        }

        /// <summary>
        /// Stores a display alias for an application in the saved data, writes the data out, and
        /// reloads the installed list. The first entry found is updated; if none exists, a new
        /// entry is built from the event.
        /// </summary>
        private void AliasApp(AppPhoneEvent arg)
        {

            var cur = Cursor;
            try
            {
                Cursor = Cursors.Wait;
                var apps = Util.WpIsolateSaveData.Current.WpApplication;
                // Find compares the id strings exactly, so the stored id and arg.Guid must use the
                // same form and letter case to match.
                var wpapp = apps.Find(a => a.Guid == arg.Guid);

                if (wpapp != null)
                {
                    wpapp.RenameTitle = arg.Alias;
                }
                else
                {
                    // The new entry takes the current name as Title, so both the name and the
                    // alias are kept.
                    wpapp = new WpDeployApplication { Guid = arg.Guid, Title = arg.Name, RenameTitle = arg.Alias };
                }

                // AddData is called for an existing entry too; what it does with a second add of
                // an entry is decided by WpIsolateSaveData.
                Util.WpIsolateSaveData.Current.AddData(wpapp);
                // Save runs before the reload, so the saved data already holds the alias when the
                // list is fetched again.
                Util.WpIsolateSaveData.Save();
                PanelAppsInst.RemoteApplications = Util.WPhoneDevice.ListApplicationsInstalled();
                PanelAppsInst.expAppIns.IsEnabled = true;
                PanelAppsInst.Expanded = true;
                Cursor = cur;
            }
            catch (Exception err)
            {
                // The list disabled before this call is usable again, as after a success.
                PanelAppsInst.expAppIns.IsEnabled = true;
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.AliasError + err.Message, WindowsPhoneToolbox.Resources.TitleWindows);
            }
            CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString(); 
        }

        /// <summary>
        /// Stops any running instance, then uninstalls the application, and reloads the installed
        /// list. It runs for both the apps-list uninstall and the explorer Remove command.
        /// </summary>
        private void UninstallApp(AppPhoneEvent arg)
        {

            Cursor cur = Cursor;
            try
            {
                Cursor = Cursors.Wait;
                // Running instances are ended before Uninstall is called. Each step looks the
                // application up again by the same parsed Guid.
                WPhoneDevice.CurrentDevice.GetApplication(new Guid(arg.Guid)).TerminateRunningInstances();
                WPhoneDevice.CurrentDevice.GetApplication(new Guid(arg.Guid)).Uninstall();
                // The installed list is reloaded only on success; on a failure the catch only
                // enables it again.
                PanelAppsInst.RemoteApplications = Util.WPhoneDevice.ListApplicationsInstalled();
                PanelAppsInst.expAppIns.IsEnabled = true;
                PanelAppsInst.Expanded = true;
                Cursor = cur;
            }
            catch (Exception err)
            {
                // Only the failure path lands here; the list keeps its old contents but can be
                // used again.
                PanelAppsInst.expAppIns.IsEnabled = true;
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.UninstallError + err.Message, WindowsPhoneToolbox.Resources.TitleWindows);
            }
            CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString(); 
            // Re-enables the explorer tree, which the explorer Remove command disables before
            // queuing this worker.
            PanelExplorer.TreeView.IsEnabled = true;
        }

        /// <summary>
        /// Starts a fresh install or an in-place update of a XAP; e must be an UploadPhoneEvent. It
        /// disables the deploy controls before queuing, so no second upload can be started from
        /// them while this one waits.
        /// </summary>
        private void PanelDeployUploadCommand(object sender, RoutedEventArgs e)
        {
            if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
               {
                   MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                   return;
               }

            // None of these five deploy controls is turned back on in this control; the workers
            // clear the chosen XAP through PanelDeploy.Clearxap.
            PanelDeploy.BntNewDeploy.IsEnabled = false;
            PanelDeploy.BntUpdDeploy.IsEnabled = false;
            PanelDeploy.BntCache.IsEnabled = false;
            PanelDeploy.fileUpload.IsEnabled = false;
            PanelDeploy.Chklaunch.IsEnabled = false;

            UploadPhoneEvent arg = (UploadPhoneEvent)e;
            // The status text is saved once here, for whichever of the two workers runs.
            CelPhoneMsg.Tag = CelPhoneMsg.Text;  
            // NewDeploy removes any existing copy and installs again; UpdDeploy updates the
            // installed application in place.
            if (arg.NewDeploy)
            {
                CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitDeploy;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new UploadAppHandle(this.NewDeploy), arg);
            }
            else
            {
                CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitUpdate;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new UploadAppHandle(this.UpdDeploy), arg);
            }
        }

        /// <summary>
        /// Reloads the explorer tree for the application in arg.Guid; only the Guid of the event is
        /// read.
        /// </summary>
        private void UpdateIsoFilesControl(AppPhoneEvent arg)
        {
            var cur = Cursor;
            Cursor = Cursors.Wait;
            // Clearing Application first means the next assignment always changes the value, even
            // when the same id is already shown.
            PanelExplorer.Application = null;
            PanelExplorer.Application = arg.Guid;
            CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString(); 
            PanelExplorer.TreeView.IsEnabled = true;
            Cursor = cur;
        }

        /// <summary>
        /// Ends any running instance, updates the installed application from the XAP, and launches
        /// it when LaunchAfter is set. Whether that works or fails, it then clears the chosen XAP
        /// and reloads the installed list.
        /// </summary>
        private void UpdDeploy(UploadPhoneEvent arg)
        {
            var cur = Cursor;
            Cursor = Cursors.Wait;

            try
            {
                RemoteApplication app = WPhoneDevice.CurrentDevice.GetApplication(new Guid(arg.Guid));
                app.TerminateRunningInstances();

                // Genre, icon and XAP path all come from the deploy panel's event unchanged.
                app.UpdateApplication(arg.Genre, arg.Icon, arg.Filexap);

                if (arg.LaunchAfter)
                {
                    app.Launch();
                    WPhoneDevice.CurrentDevice.Activate();
                }
            }
            catch (OutOfMemoryException exm)
            {
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.OutOfMemoryDevice + exm.Message);
            }
            catch (Exception err)
            {
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.UpdateError + err.Message, WindowsPhoneToolbox.Resources.TitleWindows);
            }

            // The wait cursor is set again because a catch above may already have put the old
            // cursor back.
            Cursor = Cursors.Wait;
            PanelDeploy.Clearxap();

            try
            {
                // Any failure to reload the list leaves it empty rather than showing stale
                // entries.
                PanelAppsInst.RemoteApplications = Util.WPhoneDevice.ListApplicationsInstalled();
            }
            catch
            {
                PanelAppsInst.RemoteApplications = null;
            }

            PanelAppsInst.expAppIns.IsEnabled = true;
            PanelAppsInst.Expanded = true;
            CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString(); 
            Cursor = cur;
        }

        /// <summary>
        /// Installs the XAP as a fresh application: an existing install with the same id is ended
        /// and removed first. Cleanup after the try matches UpdDeploy.
        /// </summary>
        private void NewDeploy(UploadPhoneEvent arg)
        {
            var cur = Cursor;
            Cursor = Cursors.Wait;

            try
            {
                // Only an installed copy is removed, so a first deploy goes straight to
                // InstallApplication.
                if (WPhoneDevice.CurrentDevice.IsApplicationInstalled(new Guid(arg.Guid)))
                {
                    RemoteApplication app = WPhoneDevice.CurrentDevice.GetApplication(new Guid(arg.Guid));
                    app.TerminateRunningInstances();
                    app.Uninstall();
                }
                              
                 // The second Guid is passed as Guid.Empty.
                 WPhoneDevice.CurrentDevice.InstallApplication(new Guid(arg.Guid), Guid.Empty, arg.Genre, arg.Icon, arg.Filexap);
                
                if (arg.LaunchAfter)
                {
                    // The application is looked up again after the install, because the object
                    // from the removal step referred to the uninstalled copy.
                    RemoteApplication app = WPhoneDevice.CurrentDevice.GetApplication(new Guid(arg.Guid));
                    app.Launch();
                    WPhoneDevice.CurrentDevice.Activate();
                }

            }
            catch (OutOfMemoryException exm)
            {
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.OutOfMemoryDevice + exm.Message);
            }
            catch (Exception err)
            {
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.DeployError + err.Message, WindowsPhoneToolbox.Resources.TitleWindows);

            }

            Cursor = Cursors.Wait;
            PanelDeploy.Clearxap();

            try
            {
                PanelAppsInst.RemoteApplications = Util.WPhoneDevice.ListApplicationsInstalled();
            }
            catch
            {
                PanelAppsInst.RemoteApplications = null;
            }

            PanelAppsInst.expAppIns.IsEnabled = true;
            PanelAppsInst.Expanded = true;
            CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString(); 
            Cursor = cur;
        }

        /// <summary>
        /// Queues explorer workers that take their inputs as an object array. The order of the List
        /// built in PanelExplorerCommand must match the casts at the top of each worker, or those
        /// casts throw.
        /// </summary>
        private delegate void ExplorerCommandHandle(object[] args);

        /// <summary>
        /// Copies an isolated-storage folder to the PC, into a subfolder named after the root node
        /// of the explorer tree. Any earlier folder of that name is deleted first. The copy returns
        /// counts and error lines; with no errors, Windows Explorer is opened on the result.
        /// </summary>
        private void CopyDir(object[] args)
        {
            var cur = Cursor;
            Cursor = Cursors.Wait;
            // Positions are fixed by the caller: event, close-instance flag, destination folder,
            // then the selected-files flag.
            ExplorerPhoneEvent arg = (ExplorerPhoneEvent)args[0];
            bool chklaunchAppCop = (bool)args[1];
            string folderdst = (string)args[2];
            // This flag is true only for the CopyFilesSeleted command. It is passed to CopyIsoDir
            // and also decides whether the tree is reloaded afterwards.
            bool refeshlist = (bool)args[3];

            try
            {
                if (chklaunchAppCop)
                {
                    RemoteApplication app = WPhoneDevice.CurrentDevice.GetApplication(new Guid(arg.Guid));
                    app.TerminateRunningInstances();
                }
                int folders = 0;
                int files = 0;

                // cria o diretorio principal

                if (!(System.IO.Directory.Exists(folderdst)))
                    System.IO.Directory.CreateDirectory(folderdst);

                // Example: a destination of C:\Backup with a root node header of MyApp gives
                // C:\Backup\MyApp.
                folderdst = Path.Combine(folderdst, ((TreeViewWithIcons)PanelExplorer.TreeView.Items[0]).HeaderText);

                // The earlier copy is removed recursively; PanelExplorerCommand has already asked
                // the user when this folder existed.
                if (System.IO.Directory.Exists(folderdst))
                    System.IO.Directory.Delete(folderdst, true);

                // FullName gives the absolute path that is later handed to Windows Explorer.
                folderdst = Directory.CreateDirectory(folderdst).FullName;

                // The folder and file counts come back through ref, and each failure returns as
                // one string in the array.
                string[] err = WPhoneDevice.CopyIsoDir(arg.Guid, arg.IsoFileInfo, folderdst, refeshlist, ref folders,
                                                       ref files);

                PanelExplorer.TreeView.IsEnabled = true;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();

                if (refeshlist)
                {
                    PanelExplorer.Application = null;
                    PanelExplorer.Application = arg.Guid;
                }

                string msg = WindowsPhoneToolbox.Resources.FolderCop + folders.ToString(CultureInfo.InvariantCulture) + "\n";
                msg = msg + WindowsPhoneToolbox.Resources.FileCop + files.ToString(CultureInfo.InvariantCulture) + "\n";

                // Joins the error strings, each ending in a newline; an empty array gives an empty
                // string, which means success.
                string messageErros = err.Aggregate(string.Empty, (current, s) => current + (s + "\n"));

                if (messageErros.Length != 0)
                {
                    Cursor = cur;
                    msg = msg + "\n" + WindowsPhoneToolbox.Resources.Errors + "\n" + messageErros;
                    MessageBox.Show(msg, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    // The path is quoted so that folders with spaces open as one argument.
                    Process.Start("explorer.exe", "\"" + folderdst + "\"");
                }
            }
            catch (Exception msgerror)
            {
                Cursor = cur;
                PanelExplorer.TreeView.IsEnabled = true;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
                // On failure the tree is always reloaded, because the device may have been partly
                // changed.
                PanelExplorer.Application = null;
                PanelExplorer.Application = arg.Guid;
                MessageBox.Show(WindowsPhoneToolbox.Resources.ErrCopFolder + msgerror.Message, WindowsPhoneToolbox.Resources.TitleWindows);
            }

            Cursor = cur;
        }

        /// <summary>
        /// Deletes every plain file in the chosen folder, skipping subfolders, root and system
        /// entries. Each DeleteFile result is counted when empty and collected as an error line
        /// when not. The tree is reloaded only when at least one result was empty.
        /// </summary>
        private void DeleteAllFiles(object[] args)
        {
            var cur = Cursor;
            Cursor = Cursors.Wait;

            ExplorerPhoneEvent arg = (ExplorerPhoneEvent)args[0];
            bool chklaunchAppDel = (bool)args[1];
            string error = string.Empty;
            int errorcount = 0;
           

            try
            {
                if (chklaunchAppDel)
                {
                    RemoteApplication app = WPhoneDevice.CurrentDevice.GetApplication(new Guid(arg.Guid));
                    app.TerminateRunningInstances();
                }

                // The query is lazy, so the DeleteFile calls run one by one inside the foreach
                // below. If one throws, the deletions already done stay done.
                var ifiles = (from item in arg.IsoFileInfo.Files where (!item.IsDiretory && !item.IsRoot && !item.IsSystem) select WPhoneDevice.DeleteFile(arg.Guid, arg.IsoFileInfo, item.Name));

                foreach (var s in ifiles)
                {
                    // Example: results "", "" and "locked" give errorcount 2 and an error text of
                    // "locked" followed by a newline. The message then shows 2 after the FilesDel
                    // text.
                    if (s.Length == 0)
                        errorcount++;
                    else
                        error = error + s + "\n";
                }

                PanelExplorer.TreeView.IsEnabled = true;

                if (errorcount > 0)
                {
                    PanelExplorer.Application = null;
                    PanelExplorer.Application = arg.Guid;
                }

                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
                // The FilesDel text is followed by the count of empty results.
                string errors = WindowsPhoneToolbox.Resources.FilesDel + errorcount.ToString(CultureInfo.InvariantCulture);

                if (error.Length != 0)
                {
                    Cursor = cur;
                    errors = errors + WindowsPhoneToolbox.Resources.Errors + "\n" + error;
                    MessageBox.Show(errors, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception err)
            {
                PanelExplorer.TreeView.IsEnabled = true;
                PanelExplorer.Application = null;
                PanelExplorer.Application = arg.Guid;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.ErrDelFilesInFolder + err.Message, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            Cursor = cur;
        }

        /// <summary>
        /// Deletes the files selected in the folder listing through deleteSelectedIsoDir. That call
        /// returns error lines and sets the count through ref. The tree is reloaded only when the
        /// count is above zero.
        /// </summary>
        private void DeleteSeletcFiles(object[] args)
        {
            var cur = Cursor;
            Cursor = Cursors.Wait;

            ExplorerPhoneEvent arg = (ExplorerPhoneEvent)args[0];
            bool chklaunchAppDel = (bool)args[1];
            int errorcount = 0;

            try
            {
                if (chklaunchAppDel)
                {
                    RemoteApplication app = WPhoneDevice.CurrentDevice.GetApplication(new Guid(arg.Guid));
                    app.TerminateRunningInstances();
                }

                // The whole Files collection is handed over; the helper decides which entries
                // count as selected.
                string[] err = WPhoneDevice.deleteSelectedIsoDir(arg.Guid, arg.IsoFileInfo.Files, ref errorcount);

                PanelExplorer.TreeView.IsEnabled = true;

                if (errorcount > 0)
                {
                    PanelExplorer.Application = null;
                    PanelExplorer.Application = arg.Guid;
                }

                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
                string errors = WindowsPhoneToolbox.Resources.FilesDel + errorcount.ToString(CultureInfo.InvariantCulture);
                // As in CopyDir, an empty error array gives an empty string, and no message box is
                // shown.
                string messageErros = err.Aggregate(string.Empty, (current, s1) => current + (s1 + "\n"));

                if (messageErros.Length != 0)
                {
                    Cursor = cur;
                    errors = errors + "\n" + WindowsPhoneToolbox.Resources.Errors + "\n" + messageErros;
                    MessageBox.Show(errors, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception err)
            {
                PanelExplorer.TreeView.IsEnabled = true;
                PanelExplorer.Application = null;
                PanelExplorer.Application = arg.Guid;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.ErrDelFilesSeleted + err.Message, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            Cursor = cur;
        }

        /// <summary>
        /// Deletes the chosen folder on the device and always reloads the tree, after both success
        /// and failure.
        /// </summary>
        private void DeleteDir(object[] args)
        {
            var cur = Cursor;
            Cursor = Cursors.Wait;

            ExplorerPhoneEvent arg = (ExplorerPhoneEvent)args[0];
            bool chklaunchAppDel = (bool)args[1];

            try
            {
                if (chklaunchAppDel)
                {
                    RemoteApplication app = WPhoneDevice.CurrentDevice.GetApplication(new Guid(arg.Guid));
                    app.TerminateRunningInstances();
                }

                // Any error surfaces only as an exception, since nothing is returned to inspect.
                WPhoneDevice.DeleteIsoDir(arg.Guid, arg.IsoFileInfo);
                PanelExplorer.Application = null;
                PanelExplorer.Application = arg.Guid;
                PanelExplorer.TreeView.IsEnabled = true;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
            }
            catch (Exception err)
            {
                PanelExplorer.TreeView.IsEnabled = true;
                PanelExplorer.Application = null;
                PanelExplorer.Application = arg.Guid;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.ErrDelFolder + err.Message, WindowsPhoneToolbox.Resources.TitleWindows , MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            Cursor = cur;
        }

        /// <summary>
        /// Sends the local files picked in the open dialog into the chosen device folder; args[1]
        /// is the dialog's FileNames array. Counting and reloading follow DeleteAllFiles: empty
        /// results are counted, others become error lines.
        /// </summary>
        private void AddFiles(object[] args)
        {
            var cur = Cursor;
            Cursor = Cursors.Wait;

            ExplorerPhoneEvent arg = (ExplorerPhoneEvent)args[0];
            string[] arrFiles = (string[])args[1];
            string error = string.Empty;
            int errorcount = 0;

            try
            {
                // The query is lazy, so each CopySendFile runs during the foreach; files sent
                // before an exception remain on the device.
                var ifiles = from item in arrFiles select WPhoneDevice.CopySendFile(arg.Guid, arg.IsoFileInfo, item, true);

                foreach (var s in ifiles)
                {
                    if (s.Length == 0)
                        errorcount++;
                    else
                        error = error + s + "\n";
                }

                PanelExplorer.TreeView.IsEnabled = true;

                if (errorcount > 0)
                {
                    PanelExplorer.Application = null;
                    PanelExplorer.Application = arg.Guid;
                }

                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();

                string errors = WindowsPhoneToolbox.Resources.FileCop + errorcount.ToString(CultureInfo.InvariantCulture);

                if (error.Length != 0)
                {
                    Cursor = cur;
                    errors = errors + WindowsPhoneToolbox.Resources.Errors + "\n" + error;
                    MessageBox.Show(errors, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception err)
            {
                PanelExplorer.TreeView.IsEnabled = true;
                PanelExplorer.Application = null;
                PanelExplorer.Application = arg.Guid;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.ErrCopFiles + err.Message, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            Cursor = cur;
        }

        /// <summary>
        /// Creates a folder with the given name under the chosen node and always reloads the tree.
        /// A non-empty returned string is shown as the error.
        /// </summary>
        private void CreateFolder(object[] args)
        {
            var cur = Cursor;
            Cursor = Cursors.Wait;

            ExplorerPhoneEvent arg = (ExplorerPhoneEvent)args[0];
            string newfolder = (string)args[1];

            try
            {
                // Failures inside the call come back as text, while exceptions go to the catch
                // below.
                string error = WPhoneDevice.CreateIsoDir(arg.Guid, arg.IsoFileInfo, newfolder);
                PanelExplorer.TreeView.IsEnabled = true;
                PanelExplorer.Application = null;
                PanelExplorer.Application = arg.Guid;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();

                if (error.Length != 0)
                {
                    Cursor = cur;
                    MessageBox.Show(error, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception err)
            {
                PanelExplorer.TreeView.IsEnabled = true;
                PanelExplorer.Application = null;
                PanelExplorer.Application = arg.Guid;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.ErrCreateFolder + err.Message, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            Cursor = cur;
        }

        /// <summary>
        /// Copies one device file to the PC. It prepares the same root-named subfolder as CopyDir,
        /// deleting any earlier one, then opens Windows Explorer on it.
        /// </summary>
        private void CopyFile(object[] args)
        {
            var cur = Cursor;
            Cursor = Cursors.Wait;

            ExplorerPhoneEvent arg = (ExplorerPhoneEvent)args[0];
            bool chklaunchAppCop = (bool)args[1];
            string folderdst = (string)args[2];

            try
            {
                if (chklaunchAppCop)
                {
                    RemoteApplication app = WPhoneDevice.CurrentDevice.GetApplication(new Guid(arg.Guid));
                    app.TerminateRunningInstances();
                }

                // cria o diretorio principal

                if (!(System.IO.Directory.Exists(folderdst)))
                    System.IO.Directory.CreateDirectory(folderdst);

                // The subfolder takes the root node's header even though a single file is copied,
                // so the file lands in the same place a folder copy would use.
                folderdst = Path.Combine(folderdst, ((TreeViewWithIcons)PanelExplorer.TreeView.Items[0]).HeaderText);

                if (System.IO.Directory.Exists(folderdst))
                    System.IO.Directory.Delete(folderdst, true);

                folderdst = Directory.CreateDirectory(folderdst).FullName;

                // Unlike CopyDir, there is no error list here, so Windows Explorer opens whenever
                // no exception is thrown.
                WPhoneDevice.CopyReceiveFile(arg.Guid, arg.IsoFileInfo, folderdst);
                PanelExplorer.TreeView.IsEnabled = true;
                PanelExplorer.Application = null;
                PanelExplorer.Application = arg.Guid;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
                Process.Start("explorer.exe", "\"" + folderdst + "\"");
            }
            catch (Exception msgerror)
            {
                PanelExplorer.TreeView.IsEnabled = true;
                PanelExplorer.Application = null;
                PanelExplorer.Application = arg.Guid;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.ErrCopFiles + msgerror.Message, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            Cursor = cur;
        }

        /// <summary>
        /// Deletes the chosen device file and always reloads the tree. The name argument passed
        /// here is string.Empty, where DeleteAllFiles passes each file's name.
        /// </summary>
        private void DeleteFile(object[] args)
        {
            var cur = Cursor;
            Cursor = Cursors.Wait;

            ExplorerPhoneEvent arg = (ExplorerPhoneEvent)args[0];
            bool chklaunchAppDel = (bool)args[1];

            try
            {
                if (chklaunchAppDel)
                {
                    RemoteApplication app = WPhoneDevice.CurrentDevice.GetApplication(new Guid(arg.Guid));
                    app.TerminateRunningInstances();
                }

                // The returned string is not inspected here; only an exception reports a failure.
                WPhoneDevice.DeleteFile(arg.Guid, arg.IsoFileInfo, string.Empty);

                PanelExplorer.TreeView.IsEnabled = true;
                PanelExplorer.Application = null;
                PanelExplorer.Application = arg.Guid;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
            }
            catch (Exception err)
            {
                PanelExplorer.TreeView.IsEnabled = true;
                PanelExplorer.Application = null;
                PanelExplorer.Application = arg.Guid;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.ErrDelFile + err.Message, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            Cursor = cur;
        }

        /// <summary>
        /// Renames the chosen device file to args[2] and always reloads the tree afterwards.
        /// </summary>
        private void RenameFile(object[] args)
        {
            var cur = Cursor;
            Cursor = Cursors.Wait;

            ExplorerPhoneEvent arg = (ExplorerPhoneEvent)args[0];
            bool chklaunchAppRen = (bool)args[1];
            string newnameFile = (string)args[2];

            try
            {
                if (chklaunchAppRen)
                {
                    RemoteApplication app = WPhoneDevice.CurrentDevice.GetApplication(new Guid(arg.Guid));
                    app.TerminateRunningInstances();
                }

                // The new name is passed as entered; empty names were already rejected in
                // PanelExplorerCommand.
                WPhoneDevice.RenameFile(arg.Guid, arg.IsoFileInfo, newnameFile);

                PanelExplorer.TreeView.IsEnabled = true;
                PanelExplorer.Application = null;
                PanelExplorer.Application = arg.Guid;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
            }
            catch (Exception err)
            {
                PanelExplorer.TreeView.IsEnabled = true;
                PanelExplorer.Application = null;
                PanelExplorer.Application = arg.Guid;
                CelPhoneMsg.Text = CelPhoneMsg.Tag.ToString();
                Cursor = cur;
                MessageBox.Show(WindowsPhoneToolbox.Resources.ErrRenFile + err.Message, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            Cursor = cur;
        }

        /// <summary>
        /// Routes explorer commands by the command string and the kind of node chosen. Root and
        /// directory nodes take one set of commands, and file nodes take Copy, Delete and Rename.
        /// An unknown command, or a node that is none of these kinds, does nothing. After each
        /// modal dialog the connection is checked again before work is queued.
        /// </summary>
        private void PanelExplorerCommand(object sender, RoutedEventArgs e)
        {
            if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
            {
                MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The event args must be an ExplorerPhoneEvent, or this cast throws.
            ExplorerPhoneEvent exp = (ExplorerPhoneEvent)e;


            // A root or directory node is tested first, so it never reaches the file commands even
            // if it is also marked as a file.
            if ((exp.IsoFileInfo.IsRoot) || (exp.IsoFileInfo.IsDiretory))
                switch (exp.Command)
                {
                    case "Launch":
                        // The tree is disabled at once, so no second command can be raised while
                        // the worker is queued; LaunchApp enables it again.
                        PanelExplorer.TreeView.IsEnabled = false;
                        CelPhoneMsg.Tag = CelPhoneMsg.Text;
                        CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitLaunch;
                        var launch = new AppPhoneEvent(AppPhoneAction.Launch, string.Empty, exp.Guid, string.Empty);
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventAppHandle(this.LaunchApp), launch);
                        break;

                    case "Refresh":
                        PanelExplorer.TreeView.IsEnabled = false;
                        CelPhoneMsg.Tag = CelPhoneMsg.Text;
                        CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitReadFiles;
                        // The action value is not read by UpdateIsoFilesControl, which only uses
                        // the Guid.
                        var refesh = new AppPhoneEvent(AppPhoneAction.None, string.Empty, exp.Guid, string.Empty);
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventAppHandle(this.UpdateIsoFilesControl), refesh);
                        break;

                    case "Remove":
                          // The uninstall question uses an empty name here, because the explorer
                          // event carries no application name.
                          var resulRemove = MessageBox.Show(string.Format(WindowsPhoneToolbox.Resources.QUinstall, string.Empty), WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.YesNo, MessageBoxImage.Question);
                          if (resulRemove == MessageBoxResult.Yes)
                          {
                              if((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                              {
                                  MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                  return;
                              }
                              PanelExplorer.TreeView.IsEnabled = false;
                              CelPhoneMsg.Tag = CelPhoneMsg.Text;
                              CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitUinstall;
                              PanelAppsInst.expAppIns.IsEnabled = false;
                              // The explorer is emptied before ShowPanelApps reloads the lists
                              // synchronously; the queued uninstall runs after that reload.
                              PanelExplorer.Application = null;
                              ShowPanelApps();
                              var remove = new AppPhoneEvent(AppPhoneAction.Uninstall, string.Empty, exp.Guid, string.Empty);
                              Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventAppHandle(this.UninstallApp), remove);
                          }
                          break;

                    case "Copy":
                    case "CopyFilesSeleted":

                          // Both copy commands share the steps below; this flag alone marks the
                          // selected-files form.
                          bool seletFiles = exp.Command == "CopyFilesSeleted";

                          var folder = new System.Windows.Forms.FolderBrowserDialog { Description = WindowsPhoneToolbox.Resources.DescFolderCopy };

                          if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                          {

                              string folderdst = folder.SelectedPath;

                              var folderRootDst = new DirectoryInfo(folderdst);

                              // A drive root such as C:\ is refused as the destination, and
                              // nothing is queued.
                              if (folderRootDst.Root.FullName == folderRootDst.FullName)
                              {
                                  MessageBox.Show(WindowsPhoneToolbox.Resources.ErrRootDel, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK,
                                                  MessageBoxImage.Warning);
                                  return;
                              }

                              // A folder whose Files is null is reported as empty and nothing is
                              // copied; an empty but non-null collection still goes ahead.
                              if (exp.IsoFileInfo.Files == null)
                              {
                                  MessageBox.Show(WindowsPhoneToolbox.Resources.FolderEmpty, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                  return;
                              }
                              // This is the same subfolder path that CopyDir builds, checked here
                              // so the user can refuse its deletion first.
                              string folderbind = Path.Combine(folderdst, ((TreeViewWithIcons)PanelExplorer.TreeView.Items[0]).HeaderText);

                              if (Directory.Exists(folderbind))
                              {
                                  var resuldel = MessageBox.Show(string.Format(WindowsPhoneToolbox.Resources.QDelDir,
                                                                            ((TreeViewWithIcons)PanelExplorer.TreeView.Items[0]).
                                                                                HeaderText), WindowsPhoneToolbox.Resources.TitleWindows,
                                                              MessageBoxButton.YesNo, MessageBoxImage.Question);
                                  // Answering No stops the copy; Yes lets CopyDir delete the
                                  // existing folder.
                                  if (resuldel == MessageBoxResult.No) return;
                              }


                            if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                              {
                                  MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                  return;
                              }

                          // This flag stays false unless the user agrees below, so CopyDir leaves
                          // the application running.
                          bool chklaunchAppCop = false;

                          // A null IsChecked, the indeterminate state, counts as unchecked. A No
                          // answer still lets the copy go on, just without ending the running
                          // instance.
                          if (PanelExplorer.ChkAppRun.IsChecked != null)
                                  if (PanelExplorer.ChkAppRun.IsChecked.Value)
                                  {
                                      var resul = MessageBox.Show(WindowsPhoneToolbox.Resources.CloseInstance, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.YesNo, MessageBoxImage.Question);
                                      if (resul == MessageBoxResult.Yes) chklaunchAppCop = true;

                                      if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                                      {
                                          MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                          return;
                                      }
                                  }

                              PanelExplorer.TreeView.IsEnabled = false;
                              CelPhoneMsg.Tag = CelPhoneMsg.Text;
                              CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitCopyFolder;

                              // Order must match the casts in CopyDir: event, close flag,
                              // destination, selected flag.
                              var args = new List<object> { exp, chklaunchAppCop, folderdst, seletFiles };
                              Dispatcher.BeginInvoke(DispatcherPriority.Background, new ExplorerCommandHandle(this.CopyDir), (args.ToArray()));
                          }
                          break;

                    case "DeleteFilesSeleted":
                          // Asked before anything else, so a No answer leaves the device and the
                          // tree untouched.
                          var resulSeleted = MessageBox.Show(WindowsPhoneToolbox.Resources.QDelSeleted, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.YesNo, MessageBoxImage.Question);
                          if (resulSeleted == MessageBoxResult.Yes)
                          {
                              if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                              {
                                  MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                  return;
                              }

                              bool chklaunchAppDel = false;

                              if (PanelExplorer.ChkAppRun.IsChecked != null)
                                if (PanelExplorer.ChkAppRun.IsChecked.Value)
                                {
                                    var resul = MessageBox.Show(WindowsPhoneToolbox.Resources.CloseInstance, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.YesNo, MessageBoxImage.Question);
                                    if (resul == MessageBoxResult.Yes) chklaunchAppDel = true;

                                    if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                                    {
                                        MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                        return;
                                    }
                                }

                              PanelExplorer.TreeView.IsEnabled = false;
                              CelPhoneMsg.Tag = CelPhoneMsg.Text;
                              CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitDelFilesFolder;
                              // Order must match DeleteSeletcFiles: event, then close flag.
                              var args = new List<object> { exp, chklaunchAppDel };
                              Dispatcher.BeginInvoke(DispatcherPriority.Background, new ExplorerCommandHandle(DeleteSeletcFiles), (args.ToArray()));
                          }


                          break;

                    case "DeleteAll":
                          // One confirmation covers deleting every plain file in the folder.
                          var resultDelAll = MessageBox.Show(WindowsPhoneToolbox.Resources.QDelAllFiles, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.YesNo, MessageBoxImage.Question);
                          if (resultDelAll == MessageBoxResult.Yes)
                          {
                              if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                              {
                                  MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                  return;
                              }

                              bool chklaunchAppDel = false;

                              if (PanelExplorer.ChkAppRun.IsChecked != null)
                                  if (PanelExplorer.ChkAppRun.IsChecked.Value)
                                  {
                                      var resul = MessageBox.Show(WindowsPhoneToolbox.Resources.CloseInstance, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.YesNo, MessageBoxImage.Question);
                                      if (resul == MessageBoxResult.Yes) chklaunchAppDel = true;

                                      if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                                      {
                                          MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                          return;
                                      }
                                  }

                              PanelExplorer.TreeView.IsEnabled = false;
                              CelPhoneMsg.Tag = CelPhoneMsg.Text;
                              CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitDelFilesFolder;
                              // Order must match DeleteAllFiles: event, then close flag.
                              var args = new List<object> { exp, chklaunchAppDel };
                              Dispatcher.BeginInvoke(DispatcherPriority.Background, new ExplorerCommandHandle(DeleteAllFiles), (args.ToArray()));
                          }

                          break;

                    case "Delete":
                          // The folder itself is removed after this one confirmation.
                          var resulDelFolder = MessageBox.Show(WindowsPhoneToolbox.Resources.QDelFolder, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.YesNo, MessageBoxImage.Question);
                          if (resulDelFolder == MessageBoxResult.Yes)
                          {
                              if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                              {
                                  MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                  return;
                              }

                              bool chklaunchAppDel = false;

                              if (PanelExplorer.ChkAppRun.IsChecked != null)
                                  if (PanelExplorer.ChkAppRun.IsChecked.Value)
                                  {
                                      var resul = MessageBox.Show(WindowsPhoneToolbox.Resources.CloseInstance, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.YesNo, MessageBoxImage.Question);
                                      if (resul == MessageBoxResult.Yes) chklaunchAppDel = true;

                                      if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                                      {
                                          MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                          return;
                                      }
                                  }
                              PanelExplorer.TreeView.IsEnabled = false;
                              CelPhoneMsg.Tag = CelPhoneMsg.Text;
                              CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitDelFolder;
                              // Order must match DeleteDir: event, then close flag.
                              var args = new List<object> { exp, chklaunchAppDel };
                              Dispatcher.BeginInvoke(DispatcherPriority.Background, new ExplorerCommandHandle(DeleteDir), (args.ToArray()));
                          }
                          break;

                    case "AddFiles":

                          bool? retval;
                          // Multiselect lets several local files go in one AddFiles call.
                          var dialog = new OpenFileDialog { Multiselect = true, Title = WindowsPhoneToolbox.Resources.SeletFilesAdd };
                          retval = dialog.ShowDialog();

                          // Cancel or a closed dialog gives false or null; both end the command
                          // without queuing.
                          if (!retval.GetValueOrDefault()) break;

                          if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                          {
                              MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                              return;
                          }

                          CelPhoneMsg.Tag = CelPhoneMsg.Text;
                          CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitAddFile;

                          PanelExplorer.TreeView.IsEnabled = false;
                          // FileNames holds the full local paths of every picked file, in the
                          // order the dialog returns them.
                          var args2 = new List<object> { exp, dialog.FileNames };
                          Dispatcher.BeginInvoke(DispatcherPriority.Background, new ExplorerCommandHandle(AddFiles), (args2.ToArray()));

                          break;

                    case "CreateFolder":

                          string data = string.Empty;
                          // The folder name comes back through the ref argument.
                          var result = InputBoxControl.InputBox(WindowsPhoneToolbox.Resources.TitleWindows, WindowsPhoneToolbox.Resources.FolderName, ref data);
                          if (result == System.Windows.Forms.DialogResult.OK)
                          {
                              // An empty name is refused before the connection check, and nothing
                              // is queued.
                              if (string.IsNullOrEmpty(data))
                              {
                                  MessageBox.Show(WindowsPhoneToolbox.Resources.FoderNameEmpty, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);
                                  return;
                              }
                              if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                              {
                                  MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                  return;
                              }
                              CelPhoneMsg.Tag = CelPhoneMsg.Text;
                              CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitCreateFolder;
                              PanelExplorer.TreeView.IsEnabled = false;
                              // Order must match CreateFolder: event, then the folder name.
                              var args1 = new List<object> { exp, data };
                              Dispatcher.BeginInvoke(DispatcherPriority.Background, new ExplorerCommandHandle(CreateFolder), (args1.ToArray()));
                          }
                          break;
                }
            else if (exp.IsoFileInfo.IsFile)
                switch (exp.Command)
                {
                    // For a single file, only the existing-folder question is asked before
                    // queuing; there is no drive-root test and no empty-folder test, unlike the
                    // directory copy.
                    case "Copy":
                          var folder = new System.Windows.Forms.FolderBrowserDialog { Description = WindowsPhoneToolbox.Resources.DescFolderCopy };

                          if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                          {
                              string folderdst = folder.SelectedPath;
                              // This is the path that CopyFile will delete and recreate; it is
                              // built here only to ask first.
                              string folderbind = Path.Combine(folderdst, ((TreeViewWithIcons)PanelExplorer.TreeView.Items[0]).HeaderText);

                              if (Directory.Exists(folderbind))
                              {
                                  var resuldel = MessageBox.Show(string.Format(WindowsPhoneToolbox.Resources.QDelDir,
                                                                            ((TreeViewWithIcons)PanelExplorer.TreeView.Items[0]).
                                                                                HeaderText), WindowsPhoneToolbox.Resources.TitleWindows,
                                                              MessageBoxButton.YesNo, MessageBoxImage.Question);
                                  if (resuldel == MessageBoxResult.No) return;
                              }

                              if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                              {
                                  MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                  return;
                              }

                              bool chklaunchAppCop = false;

                              if (PanelExplorer.ChkAppRun.IsChecked != null)
                                  if (PanelExplorer.ChkAppRun.IsChecked.Value)
                                  {
                                      var resul = MessageBox.Show(WindowsPhoneToolbox.Resources.CloseInstance, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.YesNo, MessageBoxImage.Question);
                                      if (resul == MessageBoxResult.Yes) chklaunchAppCop = true;

                                      if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                                      {
                                          MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                          return;
                                      }
                                  }
                              CelPhoneMsg.Tag = CelPhoneMsg.Text;
                              CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitCopFile;
                              PanelExplorer.TreeView.IsEnabled = false;
                              // Order must match CopyFile: event, close flag, destination.
                              var args = new List<object> { exp, chklaunchAppCop, folderdst };
                              Dispatcher.BeginInvoke(DispatcherPriority.Background, new ExplorerCommandHandle(CopyFile), (args.ToArray()));
                          }
                          break;

                    // A file delete asks no yes/no confirmation; only the optional close-instance
                    // question comes before queuing.
                    case "Delete":

                          bool chklaunchAppDel = false;

                          if (PanelExplorer.ChkAppRun.IsChecked != null)
                              if (PanelExplorer.ChkAppRun.IsChecked.Value)
                              {
                                  var resul = MessageBox.Show(WindowsPhoneToolbox.Resources.CloseInstance, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.YesNo, MessageBoxImage.Question);
                                  if (resul == MessageBoxResult.Yes) chklaunchAppDel = true;

                                  if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                                  {
                                      MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                      return;
                                  }
                              }

                          CelPhoneMsg.Tag = CelPhoneMsg.Text;
                          CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitDelFile;
                          PanelExplorer.TreeView.IsEnabled = false;
                          // Order must match DeleteFile: event, then close flag.
                          var args1 = new List<object> { exp, chklaunchAppDel };
                          Dispatcher.BeginInvoke(DispatcherPriority.Background, new ExplorerCommandHandle(DeleteFile), (args1.ToArray()));
                          break;

                    case "Rename":

                          // Here the close-instance question comes before the new-name prompt, so
                          // it is asked even if the rename is then cancelled.
                          bool chklaunchAppRen = false;

                          if (PanelExplorer.ChkAppRun.IsChecked != null)
                              if (PanelExplorer.ChkAppRun.IsChecked.Value)
                              {
                                  var resul = MessageBox.Show(WindowsPhoneToolbox.Resources.CloseInstance, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.YesNo, MessageBoxImage.Question);
                                  if (resul == MessageBoxResult.Yes) chklaunchAppRen = true;

                                  if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                                  {
                                      MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                      return;
                                  }
                              }

                          string newnameFile = string.Empty;
                          var resultren = InputBoxControl.InputBox(WindowsPhoneToolbox.Resources.TitleWindows, WindowsPhoneToolbox.Resources.NewName, ref newnameFile);
                          if (resultren == System.Windows.Forms.DialogResult.OK)
                          {
                              // An empty new name is refused before anything is queued.
                              if (string.IsNullOrEmpty(newnameFile))
                              {
                                  MessageBox.Show(WindowsPhoneToolbox.Resources.NewNameEmpty, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);
                                  return;
                              }
                              if ((WPhoneDevice.CurrentDevice == null) || ((WPhoneDevice.CurrentDevice != null) && (!(WPhoneDevice.CurrentDevice.IsConnected()))))
                              {
                                  MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Warning);
                                  return;
                              }

                              CelPhoneMsg.Tag = CelPhoneMsg.Text;
                              CelPhoneMsg.Text = WindowsPhoneToolbox.Resources.WaitRenameFile;
                              PanelExplorer.TreeView.IsEnabled = false;
                              // Order must match RenameFile: event, close flag, new name.
                              var args = new List<object> { exp, chklaunchAppRen, newnameFile };
                              Dispatcher.BeginInvoke(DispatcherPriority.Background, new ExplorerCommandHandle(RenameFile), (args.ToArray()));
                          }
                          break;
                }
        }

    
        /// <summary>
        /// The About menu reuses the welcome panel; the other panels are hidden the same way as for
        /// any welcome call.
        /// </summary>
        private void AboutMenuClick(object sender, RoutedEventArgs e)
        {
            ShowPanelWelcome();
        }

    }
}
