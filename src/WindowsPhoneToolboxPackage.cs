/*
 * Hooks a Visual Studio package into shell, solution, build and debugger events to drive a Windows
 * Phone tool window. Initialize registers the menu command that opens the window and subscribes
 * this object as the sink for every event interface it implements, keeping the cookies that
 * Dispose uses to unsubscribe. Solution events keep a running project count, which the per-project
 * build callbacks turn into a progress fraction. When a build starts with a Windows Phone startup
 * project, a connect attempt is armed. The next debugger mode change then looks up that project's
 * manifest and asks the tool window to connect to the target device.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using EnvDTE80;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using Microsoft.SmartDevice.Connectivity;
using WindowsPhoneToolbox.Util;

namespace WindowsPhoneToolbox {
    [PackageRegistration(UseManagedResourcesOnly = false)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [ProvideToolWindow(typeof(WindowPhoneToolWindow))]
    [Guid(GuidList.GuidWindowsPhoneToolboxPkgString)]
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]
    public sealed class WindowsPhoneToolboxPackage : Package, IVsShellPropertyEvents, IVsSolutionEvents, IVsUpdateSolutionEvents2, IVsUpdateSolutionEvents, IVsDebuggerEvents {
        /// <summary>
        /// Tool window that the handlers update; it may still be null, which is why many handlers
        /// check it first.
        /// </summary>
        private WindowPhoneToolWindow _toolWindow;
        private IVsShell _vsShell;
        /// <summary>
        /// Cookies returned by the Advise calls in Initialize; a value of 0 means no subscription
        /// was made, and Dispose skips those.
        /// </summary>
        private uint _shellPropertyChangesCookie;
        private IVsSolutionBuildManager2 _sbm;
        private uint _updateSolutionEventsCookie;
        private IVsSolution2 _solution;
        private uint _solutionEventsCookie;
        private int _visualEffectsAllowed;
        /// <summary>
        /// Number of projects open in the solution: seeded from the project count in Initialize,
        /// raised per opened project, lowered per closing project and reset to 0 when the solution
        /// closes.
        /// </summary>
        private int _totalProjects;
        /// <summary>
        /// Count of begin and done build callbacks in the current build; held as a double so the
        /// progress division is not integer division.
        /// </summary>
        private double _currProject;
        private IVsDebugger _vsDebugger;
        private uint _debugEventsCookie;
        /// <summary>
        /// Name of the startup project when it is a Windows Phone project, otherwise empty; set at
        /// the start of each build.
        /// </summary>
        private string _projectNameStartup;
        /// <summary>
        /// Set when a build of a Windows Phone startup project begins and consumed by the next
        /// OnModeChange, so each build makes at most one connect attempt.
        /// </summary>
        private bool _tryConnect;

        /// <summary>
        /// Latest debugger mode, public and static so it can be read without this instance.
        /// </summary>
        public static DBGMODE DbgmodeNew;

        public WindowsPhoneToolboxPackage() {
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", ToString()));
        }

        #region Event Handler View

        /// <summary>
        /// Mirrors the shell's visual-effects setting into the tool window whenever it changes;
        /// other properties are ignored.
        /// </summary>
        int IVsShellPropertyEvents.OnShellPropertyChange(int propid, object var) {
            if(propid == (int)__VSSPROPID4.VSSPROPID_VisualEffectsAllowed) {
                _visualEffectsAllowed = (int)var;
                _toolWindow.EffectsEnabled = (_visualEffectsAllowed != 0);
            }
            return VSConstants.S_OK;
        }

        #endregion Event Handler View

        #region Event Handler Solution

        /// <summary>
        /// Resets the project count and clears the build display; the connect panel is shown again
        /// only when the tool window reports no solution.
        /// </summary>
        int IVsSolutionEvents.OnAfterCloseSolution(object pUnkReserved) {
            _totalProjects = 0;
            if(_toolWindow != null) {
                _toolWindow.BarText = "";
                _toolWindow.Progress = 0d;
                _toolWindow.ShowBuilding(false);
                if(!_toolWindow.HasSolution()) {
                    _toolWindow.ShowPhoneConnect(true);
                }
            }
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy) {
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded) {
            _totalProjects++;
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnAfterOpenSolution(object pUnkReserved, int fNewSolution) {
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved) {
            _totalProjects--;
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnBeforeCloseSolution(object pUnkReserved) {
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy) {
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel) {
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnQueryCloseSolution(object pUnkReserved, ref int pfCancel) {
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel) {
            return VSConstants.S_OK;
        }

        int IVsUpdateSolutionEvents2.OnActiveProjectCfgChange(IVsHierarchy pIVsHierarchy) {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Each project build counts twice toward progress, once here and once in
        /// UpdateProjectCfg_Done, so the fraction is _currProject over twice the project count.
        /// With 3 projects, the first begin gives 1/6, about 0.17, and its done gives 2/6.
        /// </summary>
        int IVsUpdateSolutionEvents2.UpdateProjectCfg_Begin(IVsHierarchy pHierProj, IVsCfg pCfgProj, IVsCfg pCfgSln, uint dwAction, ref int pfCancel) {
            _currProject++;
            if(_toolWindow != null) {
                object projectNameObject;
                pHierProj.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_Name, out projectNameObject);
                string projectName = projectNameObject as string;

                _toolWindow.BarText = "Building " + projectName + "...";
                // Skipping a zero count avoids a division by zero, which for a double would yield
                // infinity rather than an exception.
                if(_totalProjects != 0) {
                    _toolWindow.Progress = (_currProject / (_totalProjects * 2));
                }
            }
            return VSConstants.S_OK;
        }

        int IVsUpdateSolutionEvents2.UpdateProjectCfg_Done(IVsHierarchy pHierProj, IVsCfg pCfgProj, IVsCfg pCfgSln, uint dwAction, int fSuccess, int fCancel) {
            if(_toolWindow != null) {
                _toolWindow.BarText = "";
                if(_totalProjects != 0) {
                    // The increment happens before the division, so this step's own count is
                    // included.
                    _toolWindow.Progress = (++_currProject / (_totalProjects * 2));
                }
            }
            return VSConstants.S_OK;
        }

        int IVsUpdateSolutionEvents2.UpdateSolution_Begin(ref int pfCancelUpdate) {
            return VSConstants.S_OK;
        }

        int IVsUpdateSolutionEvents2.UpdateSolution_Cancel() {
            return VSConstants.S_OK;
        }

        int IVsUpdateSolutionEvents2.UpdateSolution_Done(int fSucceeded, int fModified, int fCancelCommand) {
            return VSConstants.S_OK;
        }

        int IVsUpdateSolutionEvents2.UpdateSolution_StartUpdate(ref int pfCancelUpdate) {
            return VSConstants.S_OK;
        }

        int IVsUpdateSolutionEvents.OnActiveProjectCfgChange(IVsHierarchy pIVsHierarchy) {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Resets the per-build state and decides whether this build should arm a connection
        /// attempt for the debugger handler.
        /// </summary>
        int IVsUpdateSolutionEvents.UpdateSolution_Begin(ref int pfCancelUpdate) {
            _projectNameStartup = string.Empty;
            IVsHierarchy pprojectHierarchy;
            _sbm.get_StartupProject(out pprojectHierarchy);
            // With no startup project, or one that is not aggregatable, the list stays empty.
            IVsAggregatableProject aggregatableProject = pprojectHierarchy as IVsAggregatableProject;
            string pbstrProjectTypeGuids = string.Empty;
            if(aggregatableProject != null) {
                aggregatableProject.GetAggregateProjectTypeGuids(out pbstrProjectTypeGuids);
            }
            // Only startup projects whose aggregate type GUIDs contain one of the two Windows
            // Phone GUIDs get their name recorded.
            if(pbstrProjectTypeGuids.Contains(GuidList.guidWindowsPhoneDesign) || pbstrProjectTypeGuids.Contains(GuidList.guidWindowsPhoneDesignNonSilverlightStr)) {
                object projectNameObject;
                pprojectHierarchy.GetProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_Name, out projectNameObject);
                _projectNameStartup = (string)projectNameObject;
            }

            // Both counters are reset before the check, so a build without a Windows Phone startup
            // project leaves _tryConnect false and progress at zero.
            _tryConnect = false;
            _currProject = 0d;
            _toolWindow.Progress = 0d;
            if(_toolWindow != null && !string.IsNullOrEmpty(_projectNameStartup)) {
                _tryConnect = true;
                _toolWindow.ShowBuilding(true);
                _toolWindow.BarText = "Starting build.";
            }
            return VSConstants.S_OK;
        }

        int IVsUpdateSolutionEvents.UpdateSolution_Cancel() {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// A nonzero fSucceeded marks success and fills the bar, and a cancel drops the pending
        /// connect; a plain failure leaves the text and _tryConnect as they were.
        /// </summary>
        int IVsUpdateSolutionEvents.UpdateSolution_Done(int fSucceeded, int fModified, int fCancelCommand) {
            if(_toolWindow != null) {
                if(Convert.ToBoolean(fSucceeded)) {
                    _toolWindow.BarText = "Build completed.";
                    _toolWindow.Progress = 1;
                }
                else if(Convert.ToBoolean(fCancelCommand)) {
                    _toolWindow.BarText = "Build canceled.";
                    _tryConnect = false;
                }

                // Blocks the calling thread for half a second before the building display is
                // hidden, so the final message stays on screen that long.
                System.Threading.Thread.Sleep(500);
                _toolWindow.ShowBuilding(false);
            }
            return VSConstants.S_OK;
        }

        int IVsUpdateSolutionEvents.UpdateSolution_StartUpdate(ref int pfCancelUpdate) {
            return VSConstants.S_OK;
        }

        #endregion Event Handler Solution

        #region Event Handler Debug Solution

        /// <summary>
        /// Called on every debugger mode change; when a connect is armed, it searches the startup
        /// project's items for a manifest path and, if a target device is also found, asks the tool
        /// window to connect.
        /// </summary>
        public int OnModeChange(DBGMODE dbgmodeNew) {
            if (_tryConnect) {
                if (_toolWindow != null && !string.IsNullOrEmpty(_projectNameStartup)) {
                    string pathAppManifest = string.Empty;

                    DTE2 dte2 = Package.GetGlobalService(typeof(SDTE)) as DTE2;
                    Projects projects = dte2.Solution.Projects;
                    // Projects are matched by name only; the items of each match are walked until
                    // Common.GetPathFileManifest returns a non-empty path.
                    IEnumerable<EnvDTE.Project> projectSelected = projects.Cast<EnvDTE.Project>().Where(proj => proj.Name == _projectNameStartup);
                    var results = projectSelected.Select(proj => proj.ProjectItems.GetEnumerator());
                    foreach (var projectItems in results) {
                        while (projectItems.MoveNext()) {
                            var path = Common.GetPathFileManifest((ProjectItem)projectItems.Current);
                            if (!string.IsNullOrEmpty(path)) {
                                pathAppManifest = path;
                                // This break leaves only the inner loop, so if several projects
                                // share the name, a later match can replace the path.
                                break;
                            }
                        }
                    }

                    // The phone status and connect panels are shown whether or not a manifest or
                    // device was found.
                    _toolWindow.ShowPhoneStatus(true);
                    _toolWindow.ShowPhoneConnect(true);
                    if (!string.IsNullOrEmpty(pathAppManifest)) {
                        var deviceTarget = Common.GetTargetDevice(dte2);
                        if (!string.IsNullOrEmpty(deviceTarget))
                            _toolWindow.Connect(pathAppManifest, deviceTarget);
                    }
                }
                
                // Cleared even when the tool window or project name is missing, so only the first
                // mode change after the build tries to connect.
                _tryConnect = false;
            }

            // The new mode is stored before the status text is refreshed from Common.GetStatus.
            DbgmodeNew = dbgmodeNew;
            if(_toolWindow != null) {
                _toolWindow.StatusText = Common.GetStatus();
            }
            return VSConstants.S_OK;
        }

        #endregion Event Handler Debug Solution

        /// <summary>
        /// Unsubscribes each event sink registered in Initialize, but only for services that were
        /// obtained and gave a nonzero cookie.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if((_vsShell != null) && (_shellPropertyChangesCookie != 0)) {
                _vsShell.UnadviseShellPropertyChanges(_shellPropertyChangesCookie);
            }

            if((_sbm != null) && (_updateSolutionEventsCookie != 0)) {
                _sbm.UnadviseUpdateSolutionEvents(_updateSolutionEventsCookie);
            }

            if((_solution != null) && (_solutionEventsCookie != 0)) {
                _solution.UnadviseSolutionEvents(_solutionEventsCookie);
            }

            if((_vsDebugger != null) && (_debugEventsCookie != 0)) {
                _vsDebugger.UnadviseDebuggerEvents(_debugEventsCookie);
            }
        }

        /// <summary>
        /// Menu command handler that creates the tool window if needed, shows its frame and starts
        /// the welcome timer. A missing window or frame throws NotSupportedException, and a failing
        /// Show HRESULT is raised as an exception by ThrowOnFailure.
        /// </summary>
        private void ShowToolWindow(object sender, EventArgs e) {
            _toolWindow = FindToolWindow(typeof(WindowPhoneToolWindow), 0, true) as WindowPhoneToolWindow;
            if((null == _toolWindow) || (null == _toolWindow.Frame)) { throw new NotSupportedException(Resources.CanNotCreateWindow); }
            IVsWindowFrame windowFrame = (IVsWindowFrame)_toolWindow.Frame;
            Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(windowFrame.Show());

            _toolWindow.ShowWelComeTimer(2);
        }

        #region Package Members

        /// <summary>
        /// Registers the menu command and subscribes this object to shell, solution, build and
        /// debugger events; each service is used only if it could be obtained.
        /// </summary>
        protected override void Initialize() {
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", ToString()));
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file)
            var mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if(null != mcs) {
                CommandID toolwndCommandID = new CommandID(GuidList.GuidWindowsPhoneToolboxCmdSet, (int)PkgCmdIdList.CmdidWindowPhoneToolbox);
                MenuCommand menuToolWin = new MenuCommand(ShowToolWindow, toolwndCommandID);
                mcs.AddCommand(menuToolWin);
            }

            _vsShell = ServiceProvider.GlobalProvider.GetService(typeof(SVsShell)) as IVsShell;
            if(_vsShell != null) {
                object val;
                if(ErrorHandler.Succeeded(_vsShell.GetProperty((int)__VSSPROPID4.VSSPROPID_VisualEffectsAllowed, out val))) {
                    _visualEffectsAllowed = (int)val;
                }
                _vsShell.AdviseShellPropertyChanges(this, out _shellPropertyChangesCookie);
            }

            _solution = ServiceProvider.GlobalProvider.GetService((typeof(SVsSolution))) as IVsSolution2;
            if(_solution != null) {
                object val;
                _solution.GetProperty((int)__VSPROPID.VSPROPID_ProjectCount, out val);
                // Projects already open before the subscription raise no OnAfterOpenProject, so
                // the count is seeded here.
                _totalProjects = (int)val;
                _solution.AdviseSolutionEvents(this, out _solutionEventsCookie);
            }

            _sbm = ServiceProvider.GlobalProvider.GetService(typeof(SVsSolutionBuildManager)) as IVsSolutionBuildManager2;
            if(_sbm != null) {
                _sbm.AdviseUpdateSolutionEvents(this, out _updateSolutionEventsCookie);
            }

            if(_toolWindow == null) {
                // Passing true makes FindToolWindow create the window if it does not exist yet, so
                // the effects setting can be applied at startup.
                _toolWindow = FindToolWindow(typeof(WindowPhoneToolWindow), 0, true) as WindowPhoneToolWindow;
            }
            if(_toolWindow != null) {
                _toolWindow.EffectsEnabled = (_visualEffectsAllowed != 0);
            }

            _vsDebugger = ServiceProvider.GlobalProvider.GetService(typeof(IVsDebugger)) as IVsDebugger;
            if(_vsDebugger != null) {
                _vsDebugger.AdviseDebuggerEvents(this, out _debugEventsCookie);
            }
        }

        #endregion Package Members
    }
}
