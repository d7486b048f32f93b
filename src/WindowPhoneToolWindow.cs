/*
 * Visual Studio tool window that hosts a WindowsPhoneControl and exposes its progress value, texts
 * and panel switches to the package. It listens to DTE window activation for every window and
 * moves focus into the control when the activated window's caption equals its own.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using WindowsPhoneToolbox.Controls;

namespace WindowsPhoneToolbox
{
    /// <summary>
    /// This class implements the tool window
    /// </summary>
    [Guid(GuidList.GuidToolWindowPersistanceString)]
    public class WindowPhoneToolWindow : ToolWindowPane
    {
        /// <summary>
        /// The hosted control; every property and method below forwards to it.
        /// </summary>
        private readonly WindowsPhoneControl _windowsPhone;
        private bool _enableEffects;
        /// <summary>
        /// Automation object obtained from the global service provider, used only to reach the
        /// window events.
        /// </summary>
        private readonly DTE2 _dte;
        /// <summary>
        /// Held in a field: an EnvDTE event object that nothing references can be collected, and
        /// its handlers then stop firing.
        /// </summary>
        private readonly WindowEvents _windowEvents;

        /// <summary>
        /// Hosts a new WindowsPhoneControl as the content and listens for IDE window activation.
        /// </summary>
        public WindowPhoneToolWindow() : base(null)
        {
            Caption = Resources.ToolWindowTitle;
            _windowsPhone = new WindowsPhoneControl();
            Content = _windowsPhone;
            _dte = (DTE2)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(Microsoft.VisualStudio.Shell.Interop.SDTE));
            // Passing null as the filter gives activation events for all IDE windows, which is why
            // the handler compares captions.
            _windowEvents = _dte.Events.WindowEvents[null];
            _windowEvents.WindowActivated += WindowEventsWindowActivated;
        }

        private void WindowEventsWindowActivated(Window gotFocus, Window lostFocus)
        {
            //if we're given focus and our content isn't null, give focus to our content
            if (gotFocus.Caption != Caption) return;

            _windowsPhone.Focus();
        }
        /// <summary>
        /// Turning effects on or off also switches color animation on the hosted control.
        /// </summary>
        public bool EffectsEnabled
        {
            get
            {
                return _enableEffects;   
            }
            set
            {
                _enableEffects = value;
                _windowsPhone.AnimateColor = _enableEffects;
            }       
        }
        /// <summary>
        /// Forwards to the control's Value, which this class uses as the progress value.
        /// </summary>
        public double Progress
        {
            get
            {
                return _windowsPhone.Value;
            }
            set
            {
                _windowsPhone.Value = value;
            }
        }
        public String BarText
        {
            get
            {
                return _windowsPhone.Text;
            }
            set
            {
                _windowsPhone.Text = value;
            }
        }
        /// <summary>
        /// Reads and writes the text of the control's CelPhoneMsg element.
        /// </summary>
        public String StatusText
        {
            get
            {
                return _windowsPhone.CelPhoneMsg.Text;
            }
            set
            {
                _windowsPhone.CelPhoneMsg.Text = value;
            }
        }
        /// <summary>
        /// Reports the HasSolution flag of the control's manifest editor panel.
        /// </summary>
        public bool HasSolution()
        {
            return _windowsPhone.PanelEditManifest.HasSolution;
        }
        public void ShowBuilding(bool show)
        {
            _windowsPhone.ShowPanelBuild(show);
        }
        public void ShowPhoneStatus(bool show)
        {
            _windowsPhone.ShowPanelPhone(show);
        }
        public void ShowPhoneConnect(bool show)
        {
            _windowsPhone.ShowPanelConnect(show);
        }
        /// <summary>
        /// Passes the manifest path and target device name to the control, which starts the
        /// connection.
        /// </summary>
        public void Connect(string fileManifest, string targetDevice)
        {
            _windowsPhone.TargetConnect(fileManifest, targetDevice);
        }
        public void ShowWelComeTimer(int seconds)
        {
            _windowsPhone.ShowPanelWelcomeTimer(seconds);
        }
      }
}
