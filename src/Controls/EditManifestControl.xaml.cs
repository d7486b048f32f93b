/*
 * Lists the solution's projects that have a manifest (an XML document with an App element), loads
 * the chosen project's manifest into a form, checks its values and writes the edited values back
 * through the editor. Solution events keep the project combo, _sourceProjects and _pathPrjectsName
 * in step while the control is visible. Choosing a project finds or opens the manifest document,
 * reads its text, fills the form in ShowInfoManifest and keeps that text in _xmlManifestOrig.
 * Saving parses that text again, replaces the edited parts and puts the result back into the
 * editor document. Invalid controls get a red border and an entry in _adorneErroControls, which
 * the field handlers remove as values are corrected, and longer work is queued on the dispatcher
 * at Background priority on the UI thread.
 */
#region

using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using System.Xml.XPath;
using EnvDTE;
using EnvDTE80;
using Microsoft.Expression.Media.Effects;
using WindowsPhoneToolbox.Util;

#endregion

namespace WindowsPhoneToolbox.Controls {
	/// <summary>
	/// Interaction logic for EditManifestControl.xaml
	/// </summary>
	public partial class EditManifestControl : INotifyPropertyChanged {
		/// <summary>
		/// Pairs a control marked invalid with the border brush it had before it turned red, so
		/// unmarking can put that brush back.
		/// </summary>
		private class AdorneLst {
			public Control ControlErr { get; set; }
			public Brush DefaultBrush { get; set; }
		}

		/// <summary>
		/// Automation object taken from the shell in the constructor; every lookup of the solution,
		/// its projects and open documents goes through it.
		/// </summary>
		private readonly DTE2 _dte;

		/// <summary>
		/// Project name mapped to its manifest path. Each key is also the text of its CboProjects
		/// item; a dictionary keeps no order, so keys are found by that text, not by position.
		/// </summary>
		private Dictionary<string, string> _sourceProjects;
		/// <summary>
		/// When true at the end of a successful save, the project list is reloaded instead of the
		/// selection being cleared; the flag is reset on use.
		/// </summary>
		private bool _refreshAfterEndEdit;
		/// <summary>
		/// Held in a field so the solution events object stays referenced for as long as the four
		/// handlers attached in the constructor are meant to fire.
		/// </summary>
		private readonly SolutionEvents _solutionEvents;
		/// <summary>
		/// Full name of each listed project, at the same position as its item in CboProjects; the
		/// rename handler compares these entries with the old name it receives.
		/// </summary>
		private List<string> _pathPrjectsName;
		/// <summary>
		/// Gate for CboProjectsSelectionChanged, which does nothing while this is false. It is
		/// cleared around each change the code makes to CboProjects, and it starts as false, so the
		/// combo only reacts to selections after ClearEdit has set it, which BackgroundRefresh
		/// does.
		/// </summary>
		private bool _executechangeIndex;
		/// <summary>
		/// Project whose manifest is in the form; ClearEdit sets it to null, and the save and
		/// refresh methods read its Name first so a missing project is reported instead of used.
		/// </summary>
		private Project _seletedProject;
		/// <summary>
		/// Image files of the selected project and the item source of both icon combos; a manifest
		/// image path is accepted only if it equals one of these entries.
		/// </summary>
		private List<string> _imagesSeletedProject;
		/// <summary>
		/// XAML files of the selected project, the item source of CboNavPage and the list a
		/// navigation page is checked against.
		/// </summary>
		private List<string> _fileXamlseletedProject;
		/// <summary>
		/// Text of the last load or read failure, shown by BntErroClick; an empty string means
		/// there is nothing to show.
		/// </summary>
		private string _errsFromManifest;
		/// <summary>
		/// Signature of BackgroundChangeProject, which is queued through Dispatcher.BeginInvoke
		/// with the manifest document as the first element of its array.
		/// </summary>
		private delegate void ChangeProjectCommandHandle(object[] args);
		/// <summary>
		/// Whether the control is shown; the solution event handlers change no lists and
		/// Refreshprojects does nothing while it is false.
		/// </summary>
		private bool _isVisible;
		/// <summary>
		/// Full manifest text as read from the editor. Saving parses this text again and changes
		/// only the parts the form covers, so elements and attributes the form does not show are
		/// carried over.
		/// </summary>
		private string _xmlManifestOrig;
		/// <summary>
		/// Every control currently marked invalid. Saving is refused while this list has any entry.
		/// Created with the instance, because InitializeComponent already runs the Checked handler
		/// of opt16pixel, which reads it.
		/// </summary>
		readonly List<AdorneLst> _adorneErroControls = new List<AdorneLst>();

		/// <summary>
		/// True once the solution holds at least one project; bindings read it again when a
		/// solution opens or a project is added or removed.
		/// </summary>
		public bool HasSolution {
			get { return _dte.Solution.Projects.Count > 0; }
		}

		/// <summary>
		/// A new bloom effect while HasSolution is false and null once it is true; bindings read it
		/// again after each PropertyChanged raised for MenuEfect.
		/// </summary>
		public Effect MenuEfect {

			get {
				if (HasSolution) { return null; }
				return new BloomEffect() {
					BloomSaturation = 0.01,
					BaseIntensity = 0.16,
					BloomIntensity = 0.45
				};
			}
		}


		#region "Constructor and Destructor"
		/// <summary>
		/// Runs when a solution opens: tells the bindings that HasSolution and MenuEfect may have
		/// changed, then reloads the project list if the control is visible.
		/// </summary>
		private void SolutionEventsOpened() {
			NotifyPropertyChanged("HasSolution");
			NotifyPropertyChanged("MenuEfect");
			// Recomputed from Visibility here, so a solution opened while the control is not
			// visible leaves the list untouched until it is shown.
			_isVisible = Visibility == Visibility.Visible;
			if (_isVisible) { Refreshprojects(); }
		}

		/// <summary>
		/// Finds the listed project whose stored full name equals oldName, checking the selected
		/// entry first, then gives its combo item the new name, stores the new full name and moves
		/// its manifest path to the new key. Example: App1 renamed App2 leaves the combo showing
		/// App2 and _sourceProjects mapping App2 to the path App1 had.
		/// </summary>
		private void SolutionEventsProjectRenamed(Project project, string oldName) {
			if (!_isVisible) { return; }
			int seletedIndex = CboProjects.SelectedIndex;
			int renamedIndex = -1;
			var nameKey = string.Empty;
			if (seletedIndex >= 0
			    && _pathPrjectsName[seletedIndex] == oldName) {
				renamedIndex = seletedIndex;
				nameKey = (string) CboProjects.Items[seletedIndex];
				// The combo change must not reach CboProjectsSelectionChanged, which would reload
				// the form; the index is set again after the item is replaced so the edited
				// project stays selected.
				_executechangeIndex = false;
				CboProjects.Items[seletedIndex] = project.Name;
				CboProjects.SelectedIndex = seletedIndex;
				_executechangeIndex = true;
				_pathPrjectsName[seletedIndex] = project.FullName;
			}
			else {
				// The selected entry did not match, so every position is searched; positions in
				// CboProjects and _pathPrjectsName refer to the same project.
				for (int idx = 0; idx < CboProjects.Items.Count; idx++) {
					if (_pathPrjectsName[idx] == oldName) {
						renamedIndex = idx;
						nameKey = (string) CboProjects.Items[idx];
						_executechangeIndex = false;
						CboProjects.Items[idx] = project.Name;
						_executechangeIndex = true;
						_pathPrjectsName[idx] = project.FullName;
						break;
					}
				}
			}
			// A project that is not listed has no manifest path to move.
			if (renamedIndex < 0) { return; }
			// nameKey holds the old combo text, which is also the dictionary key mapped to the
			// manifest path; the path is re-added under the new name.
			string pathManifest = _sourceProjects[nameKey];
			_sourceProjects.Remove(nameKey);
			_sourceProjects.Add(project.Name, pathManifest);
		}

		/// <summary>
		/// A new project is listed only when Common.GetPathFileManifest returns a non-empty path
		/// for it; it goes to the end of the dictionary, the full-name list and the combo alike.
		/// </summary>
		private void SolutionEventsProjectAdded(Project project) {
			NotifyPropertyChanged("HasSolution");
			NotifyPropertyChanged("MenuEfect");
			if (!_isVisible) { return; }
			try {
				string pathManifest = Common.GetPathFileManifest(project);
				if (!string.IsNullOrEmpty(pathManifest)) {
					_sourceProjects.Add(project.Name, pathManifest);
					_pathPrjectsName.Add(project.FullName);
					_executechangeIndex = false;
					CboProjects.Items.Add(project.Name);
					_executechangeIndex = true;
				}
			}
			catch (Exception ex) {
				// Any exception here, including Dictionary.Add refusing a project name that is
				// already a key, is kept for BntErro and reported, and leaves no project selected
				// with Save disabled.
				_errsFromManifest = ex.ToString();
				BntErro.Visibility = Visibility.Visible;
				MessageBox.Show(WindowsPhoneToolbox.Resources.ErrFindMnf,
					WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Error);
				CboProjects.SelectedIndex = -1;
				BntSave.IsEnabled = false;
			}
		}

		private void SolutionEventsProjectRemoved(Project project) {
			NotifyPropertyChanged("HasSolution");
			NotifyPropertyChanged("MenuEfect");
			if (!_isVisible) { return; }
			// When the removed project is the one being edited, the form is cleared first; the
			// project then leaves the lists like any other.
			int seletedIndex = CboProjects.SelectedIndex;
			if (seletedIndex >= 0
			    && (string) CboProjects.Items[seletedIndex] == project.Name) {
				ClearEdit();
			}
			// The position of the project's combo item is also its index in _pathPrjectsName.
			int index = CboProjects.Items.IndexOf(project.Name);
			// A project that was never listed, such as one with no manifest, is not found and
			// nothing changes.
			if (index < 0) { return; }
			_sourceProjects.Remove(project.Name);
			_pathPrjectsName.RemoveAt(index);
			// Cleared so the selection handler ignores any selection change the removal causes.
			_executechangeIndex = false;
			CboProjects.Items.RemoveAt(index);
			_executechangeIndex = true;
		}

		/// <summary>
		/// Builds the XAML tree first, then gets the automation object from the shell and attaches
		/// the solution handlers; DataContext is the control itself so the XAML bindings read
		/// HasSolution and MenuEfect from here.
		/// </summary>
		public EditManifestControl() {
			InitializeComponent();
			_dte = (DTE2) Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof (Microsoft.VisualStudio.Shell.Interop.SDTE));
			_solutionEvents = _dte.Events.SolutionEvents;
			_solutionEvents.Opened += SolutionEventsOpened;
			_solutionEvents.ProjectRemoved += SolutionEventsProjectRemoved;
			_solutionEvents.ProjectRenamed += SolutionEventsProjectRenamed;
			_solutionEvents.ProjectAdded += SolutionEventsProjectAdded;
			DataContext = this;
		}

		#endregion

		/// <summary>
		/// Shows the wait text and queues BackgroundRefresh at Background priority. The work still
		/// runs on the UI thread, but after pending rendering, so the wait text appears before the
		/// list is rebuilt.
		/// </summary>
		private void Refreshprojects() {
			if (!_isVisible) { return; }
			WaitReading.Visibility = Visibility.Visible;
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(BackgroundRefresh));
		}

		/// <summary>
		/// Disables the whole control and shows the wait cursor while ClearEdit empties the form
		/// and LoadProjects rebuilds the list, then restores the cursor it saved. ClearEdit also
		/// sets _executechangeIndex, so the combo reacts to selections from here on.
		/// </summary>
		private void BackgroundRefresh() {
			IsEnabled = false;
			Cursor cursor = Cursor;
			Cursor = Cursors.Wait;
			ClearEdit();
			BntSave.IsEnabled = false;
			LoadProjects();
			WaitReading.Visibility = Visibility.Hidden;
			Cursor = cursor;
			IsEnabled = true;
		}

		/// <summary>
		/// Rebuilds the project list from scratch: in each project, the first item for which
		/// Common.GetPathFileManifest gives a non-empty path supplies the manifest, and projects
		/// without one are left out. The combo is filled from the dictionary keys only after the
		/// loop.
		/// </summary>
		private void LoadProjects() {
			_sourceProjects = new Dictionary<string, string>();
			_pathPrjectsName = new List<string>();
			CboProjects.Items.Clear();
			CboProjects.SelectedIndex = -1;
			BntErro.Visibility = Visibility.Hidden;
			_errsFromManifest = string.Empty;
			try {
				IEnumerable<Project> projectsColl = _dte.Solution.Projects.Cast<Project>();
				foreach (Project project in projectsColl) {
					if (project.ProjectItems != null) {
						foreach (ProjectItem item in project.ProjectItems) {
							string pathManifest = Common.GetPathFileManifest(item);
							if (string.IsNullOrEmpty(pathManifest)) { continue; }
							// Dictionary.Add throws when two projects share a name; the catch
							// below then reports the error, and the combo stays empty because it
							// is only filled after the loop.
							_sourceProjects.Add(project.Name, pathManifest);
							_pathPrjectsName.Add(project.FullName);
							// Only the first manifest found in a project is used.
							break;
						}
					}
				}
				if (_sourceProjects.Count > 0) {
					foreach (string projectName in _sourceProjects.Keys) {
						CboProjects.Items.Add(projectName);
					}
				}
			}
			catch (Exception ex) {
				// Any failure keeps the exception text for BntErro and disables Save; the
				// dictionary and list keep whatever was added before the failure.
				_errsFromManifest = ex.ToString();
				BntErro.Visibility = Visibility.Visible;
				MessageBox.Show(WindowsPhoneToolbox.Resources.ErrReadingPrjSol,
					WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Error);
				BntSave.IsEnabled = false;
			}
		}

		/// <summary>
		/// Turns every editable part of the form on or off together. The tile title and token ID
		/// stay disabled while ChkUpdTile or ChkUpdToken is checked, because their text is then
		/// derived from the title.
		/// </summary>
		private void EnabledDisabledEdit(bool enabled) {
			TxtTitle.IsEnabled = enabled;
			TxtAuthor.IsEnabled = enabled;
			TxtDesc.IsEnabled = enabled;
			TxtPublisher.IsEnabled = enabled;
			StackVersion.IsEnabled = enabled;
			StackMoreInfo.IsEnabled = enabled;
			StackCapabilities.IsEnabled = enabled;
			TxtTokenID.IsEnabled = enabled;
			ChkUpdTile.IsEnabled = enabled;
			ChkUpdToken.IsEnabled = enabled;
			CboIconAppp.IsEnabled = enabled;
			CboIconBg.IsEnabled = enabled;
			CboNavPage.IsEnabled = enabled;
			TxtTileCount.IsEnabled = enabled;
			TxtTileTitle.IsEnabled = enabled;
			if (ChkUpdTile.IsChecked.HasValue) {
				if (ChkUpdTile.IsChecked.Value) { TxtTileTitle.IsEnabled = false; }
			}
			if (ChkUpdToken.IsChecked.HasValue) {
				if (ChkUpdToken.IsChecked.Value) { TxtTokenID.IsEnabled = false; }
			}
		}


		/// <summary>
		/// Returns the form to its empty state: no project, no file lists, no marks, and the
		/// options 16 bits per pixel, tile title following the title, token not following it.
		/// </summary>
		private void ClearEdit() {
			// Cleared so that setting CboProjects.SelectedIndex to -1 below does not re-enter
			// CboProjectsSelectionChanged, which itself calls ClearEdit.
			_executechangeIndex = false;
			EnabledDisabledEdit(false);
			ClearAdorneErroUiElement();
			_xmlManifestOrig = string.Empty;
			CboProjects.SelectedIndex = -1;
			BntErro.Visibility = Visibility.Hidden;
			_errsFromManifest = string.Empty;
			_seletedProject = null;
			_imagesSeletedProject = new List<string>();
			_fileXamlseletedProject = new List<string>();
			TxtTitle.Text = string.Empty;
			TxtAuthor.Text = string.Empty;
			TxtDesc.Text = string.Empty;
			TxtPublisher.Text = string.Empty;
			VerMaior.Text = string.Empty;
			VerMenor.Text = string.Empty;
			VerRev.Text = string.Empty;
			VerBuild.Text = string.Empty;
			opt16pixel.IsChecked = true;
			foreach (CheckBox chkinfo in StackMoreInfo.Children.OfType<CheckBox>()) {
				chkinfo.IsChecked = false;
			}
			StackCapabilities.IsEnabled = false;
			foreach (CheckBox chkcap in StackCapabilities.Children.OfType<CheckBox>()) {
				chkcap.IsChecked = false;
			}
			TxtTokenID.Text = string.Empty;
			ChkUpdTile.IsChecked = true;
			ChkUpdToken.IsChecked = false;
			CboIconAppp.SelectedIndex = -1;
			CboIconBg.SelectedIndex = -1;
			CboNavPage.SelectedIndex = -1;
			CboIconAppp.ItemsSource = null;
			CboIconBg.ItemsSource = null;
			CboNavPage.ItemsSource = null;
			TxtTileCount.Text = string.Empty;
			TxtTileTitle.Text = string.Empty;
			// Cleared a second time: emptying the text boxes and combos above fires their change
			// handlers, which mark the now empty required fields again.
			ClearAdorneErroUiElement();
			_executechangeIndex = true;
		}

		private void BntRefreshClick(object sender, RoutedEventArgs e) {
			Refreshprojects();
		}

		/// <summary>
		/// Loads the project picked in the combo. The manifest is looked up among the documents
		/// open in the editor by its stored path, or else the project's manifest item is opened; an
		/// unsaved document must be saved first. Reading the manifest is queued to
		/// BackgroundChangeProject.
		/// </summary>
		private void CboProjectsSelectionChanged(object sender, SelectionChangedEventArgs e) {
			// Ignored while hidden and while the code itself is changing the combo.
			if (!_isVisible || !_executechangeIndex) { return; }
			_errsFromManifest = string.Empty;
			BntErro.Visibility = Visibility.Hidden;
			int editProject = ((ComboBox) sender).SelectedIndex;
			if (editProject < 0) {
				ClearEdit();
				return;
			}
			Document docEdit = null;
			// A project or manifest that can't be found or opened is reported like a manifest
			// that can't be read, and the form is cleared.
			try {
				_seletedProject = Common.FindProjectByName(_dte, (string) CboProjects.SelectedItem);
				// Find in file in editor
				Documents docs = _dte.Documents;
				IEnumerator enumdocs = docs.GetEnumerator();
				while (enumdocs.MoveNext()) {
					var doc = (Document) enumdocs.Current;
					if (doc.FullName != _sourceProjects[(string) CboProjects.SelectedItem]) { continue; }
					docEdit = doc;
					break;
				}

				// Not open in the editor: the first project item for which Common.GetManifestWp
				// returns an item is opened and its document used.
				if (docEdit == null) {
					IEnumerator enumitens = _seletedProject.ProjectItems.GetEnumerator();
					while (enumitens.MoveNext()) {
						ProjectItem item = Common.GetManifestWp((ProjectItem) enumitens.Current);
						if (item == null) { continue; }
						item.Open();
						docEdit = item.Document;
						break;
					}
				}

				if (docEdit == null) {
					throw new Exception(WindowsPhoneToolbox.Resources.ManifNotFound);
				}
			}
			catch (Exception ex) {
				ClearEdit();
				_errsFromManifest = ex.ToString();
				BntErro.Visibility = Visibility.Visible;
				MessageBox.Show(WindowsPhoneToolbox.Resources.ErrReadindManifFile,
					WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			// The manifest is read from the editor text and its document closed afterwards, so
			// unsaved edits are either saved now or the load is dropped.
			if (!docEdit.Saved) {
				MessageBoxResult result = MessageBox.Show(WindowsPhoneToolbox.Resources.QSaveManifest,
					WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.YesNo, MessageBoxImage.Question);
				if (result == MessageBoxResult.No) {
					// Declining clears the selection; as _executechangeIndex is true, this
					// re-enters the handler with index -1, which clears the form.
					CboProjects.SelectedIndex = -1;
					return;
				}
				docEdit.Save();
			}
			WaitReading.Visibility = Visibility.Visible;
			var args = new List<object> { docEdit };
			// The document travels as the only element of the argument array that
			// BackgroundChangeProject unpacks.
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new ChangeProjectCommandHandle(BackgroundChangeProject), args.ToArray());
		}

		/// <summary>
		/// Sets the project's images and XAML files as combo sources, then fills the form from the
		/// manifest. The inner catch handles failures reading the manifest and the outer one
		/// failures listing project files; both clear the form and disable Save. A manifest read
		/// with invalid values leaves the form editable with Save enabled, and the marks left by
		/// ShowInfoManifest block saving until corrected.
		/// </summary>
		private void BackgroundChangeProject(object[] args) {
			var docEdit = (Document) args[0];
			IsEnabled = false;
			Cursor cursor = Cursor;
			Cursor = Cursors.Wait;
			// Get files imagem in selected project
			ClearAdorneErroUiElement();
			try {
				_imagesSeletedProject = Common.GetListFilesFromProject(_seletedProject, ".PNG", ".JPG", ".JPEG", ".BMP");
				_fileXamlseletedProject = Common.GetListFilesFromProject(_seletedProject, ".XAML");
				CboIconAppp.ItemsSource = _imagesSeletedProject;
				CboIconBg.ItemsSource = _imagesSeletedProject;
				CboNavPage.ItemsSource = _fileXamlseletedProject;
				try {
					_errsFromManifest = ShowInfoManifest(docEdit);
					WaitReading.Visibility = Visibility.Hidden;
					if (_errsFromManifest.Length > 0) {
						BntErro.Visibility = Visibility.Visible;
						// The saved cursor is put back before the message box so the wait cursor
						// does not stay while it is open.
						Cursor = cursor;
						MessageBox.Show(WindowsPhoneToolbox.Resources.ManifInvalidValue,
							WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Error);
					}
					EnabledDisabledEdit(true);
					BntSave.IsEnabled = true;
				}
				catch (Exception ex) {
					ClearEdit();
					WaitReading.Visibility = Visibility.Hidden;
					_errsFromManifest = ex.ToString();
					BntErro.Visibility = Visibility.Visible;
					BntSave.IsEnabled = false;
					Cursor = cursor;
					MessageBox.Show(WindowsPhoneToolbox.Resources.ErrReadindManifFile,
						WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			catch (Exception ex) {
				ClearEdit();
				WaitReading.Visibility = Visibility.Hidden;
				_errsFromManifest = ex.ToString();
				BntErro.Visibility = Visibility.Visible;
				BntSave.IsEnabled = false;
				Cursor = cursor;
				MessageBox.Show(WindowsPhoneToolbox.Resources.ErrReadindManifPrj,
					WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			Cursor = cursor;
			IsEnabled = true;
		}

		/// <summary>
		/// Reads the full text of the editor document, closes the document, parses the text and
		/// copies each value into its control. A value that is present but wrong marks its control,
		/// and the expander holding it, and appends a message to the returned text; a missing
		/// required element throws and the caller clears the form. An empty return means no faults
		/// were found.
		/// </summary>
		private string ShowInfoManifest(Document docEdit) {
			var errs = string.Empty;
			_xmlManifestOrig = string.Empty;
			// Load Manifest
			var selec = (EnvDTE.TextSelection) docEdit.Selection;
			selec.SelectAll();
			_xmlManifestOrig = selec.Text;
			// Saving later finds the manifest by looking in the editor and, failing that, by
			// opening the project item again.
			docEdit.Close(vsSaveChanges.vsSaveChangesPrompt);

			// Load document xml
			var manifestStream = new MemoryStream(Encoding.UTF8.GetBytes(_xmlManifestOrig));
			// XmlResolver is null so no external resource named in the text is loaded during
			// parsing; the stream is only needed while XPathDocument reads it.
			var document = new XPathDocument(new XmlTextReader(manifestStream) { XmlResolver = null });
			manifestStream.Close();
			XPathNavigator navigator = document.CreateNavigator();
			// The first App element anywhere in the document; the later paths such as
			// //App//IconPath also start from the document root, not from this node.
			XPathNavigator node = navigator.SelectSingleNode("//App");
			if (node == null) { throw new Exception(WindowsPhoneToolbox.Resources.ErrNodeAppNotFound); }
			// The boxes below are only ever ticked and the last version parts only set when
			// present, so what a previously loaded project left there is cleared first.
			foreach (CheckBox chkcap in StackCapabilities.Children.OfType<CheckBox>()) {
				chkcap.IsChecked = false;
			}
			VerRev.Text = string.Empty;
			VerBuild.Text = string.Empty;

			// Show data in controls

			TxtTitle.Text = Common.XmlUnescape(node.GetAttribute("Title", string.Empty).Trim());
			// For the four text attributes, a value that is empty after trimming counts as
			// missing.
			if (TxtTitle.Text.Length == 0) {
				AdorneErroUiElement(TxtTitle);
				errs += string.Format(WindowsPhoneToolbox.Resources.ErrNodeAppAttribEmpty, WindowsPhoneToolbox.Resources.XTitle);
			}


			TxtAuthor.Text = Common.XmlUnescape(node.GetAttribute("Author", string.Empty).Trim());
			if (TxtAuthor.Text.Length == 0) {
				AdorneErroUiElement(TxtAuthor);
				errs += string.Format(WindowsPhoneToolbox.Resources.ErrNodeAppAttribEmpty, WindowsPhoneToolbox.Resources.XAuthor);
			}

			TxtDesc.Text = Common.XmlUnescape(node.GetAttribute("Description", string.Empty).Trim());
			if (TxtDesc.Text.Length == 0) {
				AdorneErroUiElement(TxtDesc);
				errs += string.Format(WindowsPhoneToolbox.Resources.ErrNodeAppAttribEmpty, WindowsPhoneToolbox.Resources.XDescription);
			}

			TxtPublisher.Text = Common.XmlUnescape(node.GetAttribute("Publisher", string.Empty).Trim());
			if (TxtPublisher.Text.Length == 0) {
				AdorneErroUiElement(TxtPublisher);
				errs += string.Format(WindowsPhoneToolbox.Resources.ErrNodeAppAttribEmpty, WindowsPhoneToolbox.Resources.XPublisher);
			}

			string[] versions = node.GetAttribute("Version", string.Empty).Split('.');
			if (versions.Length < 2 || versions.Length > 4) {
				errs += WindowsPhoneToolbox.Resources.ErrNodeAppVersion;
				AdorneErroUiElement(VerMaior);
				AdorneErroUiElement(VerMenor);
				AdorneErroUiElement(VerRev);
				AdorneErroUiElement(VerBuild);
			}
			else {
				int versionNumber;
				var issubErr = false;
				if (!int.TryParse(versions[0], out versionNumber)) {
					issubErr = true;
					AdorneErroUiElement(VerMaior);
				}
				if (!int.TryParse(versions[1], out versionNumber)) {
					issubErr = true;
					AdorneErroUiElement(VerMenor);
				}
				if (versions.Length >= 3 && !int.TryParse(versions[2], out versionNumber)) {
					issubErr = true;
					AdorneErroUiElement(VerRev);
				}
				if (versions.Length == 4 && !int.TryParse(versions[3], out versionNumber)) {
					issubErr = true;
					AdorneErroUiElement(VerBuild);
				}
				if (issubErr) {
					errs += WindowsPhoneToolbox.Resources.ErrNodeAppVersion;
				}
			}
			// The parts are shown even when invalid so they can be corrected; VerMenor stays empty
			// when there is only one part.
			VerMaior.Text = versions[0];
			VerMenor.Text = versions.Length >= 2 ? versions[1] : string.Empty;
			if (versions.Length >= 3) { VerRev.Text = versions[2]; }
			if (versions.Length == 4) { VerBuild.Text = versions[3]; }
			//Optionals attributes Has DEFAULT values.
			try {
				// Common.XmlBoolConvert is given false for an absent attribute; if it throws, the
				// box and the ExpMore expander are marked and loading goes on.
				ChkHasSettings.IsChecked = Common.XmlBoolConvert(node.GetAttribute("HasSettings", string.Empty), false);
			}
			catch (Exception) {
				errs += WindowsPhoneToolbox.Resources.ErrNodeAppHasSett;
				AdorneErroUiElement(ChkHasSettings);
				AdorneErroUiElement(ExpMore);
			}
			try {
				ChkIsBeta.IsChecked = Common.XmlBoolConvert(node.GetAttribute("IsBeta", string.Empty), false);
			}
			catch (Exception) {
				errs += WindowsPhoneToolbox.Resources.ErrNodeAppIsBeta;
				AdorneErroUiElement(ChkIsBeta);
				AdorneErroUiElement(ExpMore);
			}
			try {
				ChkSingleInst.IsChecked = Common.XmlBoolConvert(node.GetAttribute("SingleInstanceHost", string.Empty), false);
			}
			catch (Exception) {
				errs += WindowsPhoneToolbox.Resources.ErrNodeAppSingInst;
				AdorneErroUiElement(ChkSingleInst);
				AdorneErroUiElement(ExpMore);
			}
			//To xmlNode application;
			var hubty = node.GetAttribute("HubType", string.Empty);
			if (hubty != "0" && hubty != "1" && !string.IsNullOrEmpty(hubty)) {
				errs += WindowsPhoneToolbox.Resources.ErrNodeApphupType;
				AdorneErroUiElement(ChkHubType1);
				AdorneErroUiElement(ExpMore);
			}
			else { ChkHubType1.IsChecked = (hubty == "1"); }
			// Accepted values after Common.XmlBitPixelConvert are 16, 32 or empty. Any other value
			// unchecks both options and marks them with ExpMore; an empty value also leaves both
			// unchecked, without a mark.
			var bitp = Common.XmlBitPixelConvert(node.GetAttribute("BitsPerPixel", string.Empty));
			if (bitp != "16" && bitp != "32" && !string.IsNullOrEmpty(bitp)) {
				errs += WindowsPhoneToolbox.Resources.ErrNodeAppPixel;
				AdorneErroUiElement(opt16pixel);
				AdorneErroUiElement(opt32pixel);
				AdorneErroUiElement(ExpMore);
				opt16pixel.IsChecked = false;
				opt32pixel.IsChecked = false;
			}
			else {
				opt16pixel.IsChecked = (bitp == "16");
				opt32pixel.IsChecked = (bitp == "32");
			}

			// Common node //App
			XPathNavigator eleNode = node.SelectSingleNode("//App//IconPath");
			if (eleNode == null) {
				throw new Exception(WindowsPhoneToolbox.Resources.ErrNodeIconPath);
			}
			// ToString on the navigator gives the element's text. The icon is accepted only when
			// it equals an entry of the project's image list exactly; otherwise the combo is left
			// without a selection and marked.
			var iconApp = Common.XmlUnescape(eleNode.ToString());

			if (_imagesSeletedProject.All(i => i != iconApp)) {
				errs += string.Format(WindowsPhoneToolbox.Resources.ErrNodeIconPathFileNotFound,  iconApp);
				CboIconAppp.SelectedIndex = -1;
				AdorneErroUiElement(CboIconAppp);
			}
			else { CboIconAppp.Text = iconApp; }

			eleNode = node.SelectSingleNode("//App//Capabilities");
			if (eleNode == null) { throw new Exception(WindowsPhoneToolbox.Resources.ErrNodeCap); }
			// Each child's Name is matched against the capability constants and ticks its box; an
			// unknown name is reported and marks ExpCap, whose Expanded handler removes that mark.
			// Saving rebuilds this element from the boxes, so unknown names are not written back.
			if (eleNode.HasChildren) {
				XPathNodeIterator child = eleNode.SelectChildren(string.Empty, string.Empty);
				while (child.MoveNext()) {
					var cap = child.Current.GetAttribute("Name", string.Empty);
					switch (cap) {
						case Util.Constants.IdCapAppointments:
							ChkAppointments.IsChecked = true;
							break;
						case Util.Constants.IdCapContacts:
							ChkContacts.IsChecked = true;
							break;
						case Util.Constants.IdCapGamerservices:
							ChkGamerSrv.IsChecked = true;
							break;
						case Util.Constants.IdCapIdentityDevice:
							ChkIdentDevive.IsChecked = true;
							break;
						case Util.Constants.IdCapIdentityUser:
							ChkIdentUser.IsChecked = true;
							break;
						case Util.Constants.IdCapIsvCamera:
							ChkCamera.IsChecked = true;
							break;
						case Util.Constants.IdCapLocation:
							ChkLocation.IsChecked = true;
							break;
						case Util.Constants.IdCapMedialib:
							ChkMediaLib.IsChecked = true;
							break;
						case Util.Constants.IdCapMicrophone:
							ChkMicrophone.IsChecked = true;
							break;
						case Util.Constants.IdCapNetworking:
							ChkNetworking.IsChecked = true;
							break;
						case Util.Constants.IdCapPhonedialer:
							ChkPhoneDialer.IsChecked = true;
							break;
						case Util.Constants.IdCapPushNotification:
							ChkPushNotif.IsChecked = true;
							break;
						case Util.Constants.IdCapSensors:
							ChkSensor.IsChecked = true;
							break;
						case Util.Constants.IdCapWebbrowsercomponent:
							ChkWebBrowser.IsChecked = true;
							break;
						default:
							errs += string.Format(WindowsPhoneToolbox.Resources.ErrNodeCapValue,  cap);
							AdorneErroUiElement(ExpCap);
							break;
					}
				}
			}

			eleNode = node.SelectSingleNode("//App//Tasks//DefaultTask");
			if (eleNode == null) { throw new Exception(WindowsPhoneToolbox.Resources.ErrNodeDefTask); }
			// The navigation page must equal one of the project's XAML file entries, or it is
			// reported and the combo is marked with no selection.
			var navpg = Common.XmlUnescape(eleNode.GetAttribute("NavigationPage", string.Empty));
			if (_fileXamlseletedProject.All(p => p != navpg)) {
				errs += string.Format(WindowsPhoneToolbox.Resources.ErrNodeNavpgNotFound, navpg);
				CboNavPage.SelectedIndex = -1;
				AdorneErroUiElement(CboNavPage);
			}
			else { CboNavPage.Text = navpg; }

			eleNode = node.SelectSingleNode("//App//Tokens//PrimaryToken");
			if (eleNode == null) { throw new Exception(WindowsPhoneToolbox.Resources.ErrNodePTk); }
			// An empty TokenID is reported and marked, but unlike a missing element it does not
			// stop loading.
			TxtTokenID.Text = Common.XmlUnescape(eleNode.GetAttribute("TokenID", string.Empty));
			if (TxtTokenID.Text.Length == 0) {
				errs += WindowsPhoneToolbox.Resources.ErrNodeTKId;
				AdorneErroUiElement(TxtTokenID);
			}

			eleNode = node.SelectSingleNode("//App//Tokens//PrimaryToken//TemplateType5//BackgroundImageURI");
			if (eleNode == null) { throw new Exception(WindowsPhoneToolbox.Resources.ErrNodeBgImg); }
			// The background image follows the same rule as the icon, and a fault also marks the
			// ExpTile expander.
			var imgbg = Common.XmlUnescape(eleNode.Value);
			if (_imagesSeletedProject.All(p => p != imgbg)) {
				errs += string.Format(WindowsPhoneToolbox.Resources.ErrNodeBgImgFile, imgbg);
				CboIconBg.SelectedIndex = -1;
				AdorneErroUiElement(CboIconBg);
				AdorneErroUiElement(ExpTile);
			}
			else { CboIconBg.Text = imgbg; }

			eleNode = node.SelectSingleNode("//App//Tokens//PrimaryToken//TemplateType5//Count");
			if (eleNode == null) {
				throw new Exception(WindowsPhoneToolbox.Resources.ErrNodeTileCount);
			}
			var tilecount = eleNode.Value;
			int parsetilecount;
			// Count must parse as an integer from 0 to 99 inclusive; for example 5 is shown, while
			// 100 or abc is reported, marked and leaves the box empty.
			if (!int.TryParse(tilecount, out parsetilecount)) {
				errs += WindowsPhoneToolbox.Resources.ErrNodeTileCountRanger;
				AdorneErroUiElement(TxtTileCount);
				AdorneErroUiElement(ExpTile);
				TxtTileCount.Text = string.Empty;
			}
			else if (parsetilecount < 0 || parsetilecount > 99) {
				errs += WindowsPhoneToolbox.Resources.ErrNodeTileCountRanger;
				AdorneErroUiElement(TxtTileCount);
				AdorneErroUiElement(ExpTile);
				TxtTileCount.Text = string.Empty;
			}
			else { TxtTileCount.Text = tilecount; }

			eleNode = node.SelectSingleNode("//App//Tokens//PrimaryToken//TemplateType5//Title");
			if (eleNode == null) {
				throw new Exception(WindowsPhoneToolbox.Resources.ErrNodeTitleTile);
			}
			// The tile title is shown as found, with no check.
			TxtTileTitle.Text = Common.XmlUnescape(eleNode.Value);
			return errs;
		}


		/// <summary>
		/// Starts a save. Reading _seletedProject.Name throws when no project is loaded, because
		/// the field is then null; the exception message is shown and nothing is saved. Any entry
		/// left in _adorneErroControls also stops the save.
		/// </summary>
		private void BntSaveClick(object sender, RoutedEventArgs e) {
			try {
				string name = _seletedProject.Name;
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message,
					WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			if (_adorneErroControls.Count > 0) {
				MessageBox.Show(WindowsPhoneToolbox.Resources.CorrectFist,
					WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			// The current wait text is kept in Tag so BackgroundSaveManifest can restore it after
			// showing the saving message.
			WaitReading.Tag = WaitReading.Text;
			WaitReading.Text = WindowsPhoneToolbox.Resources.WaitSave;
			WaitReading.Visibility = Visibility.Visible;
			BntSave.IsEnabled = false;			
			IsEnabled = false;
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(BackgroundSaveManifest));
		}

		/// <summary>
		/// Parses _xmlManifestOrig again, writes the form's values into it, finds or opens the
		/// manifest document in the editor and replaces its whole text with the result before
		/// saving it. Any exception ends in the error message with the exception text and leaves
		/// the form as it was.
		/// </summary>
		private void BackgroundSaveManifest() {
			Cursor cursor = Cursor;
			Cursor = Cursors.Wait;
			var errsave = false;

			try {
				var xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(_xmlManifestOrig);
				// Update node attributes. Values are set as plain text: XmlDocument escapes them
				// when it writes.
				XmlNode edit = xmlDoc.GetElementsByTagName("App")[0];
				// An App element exists here, because ShowInfoManifest threw without one and the
				// form could not have been filled.
				edit.Attributes["Title"].Value = TxtTitle.Text.Trim();
				// The revision is added only when filled, and the build only when the revision is
				// filled too. Example: 1, 2, empty, empty gives 1.2; 1, 2, 0, 7 gives 1.2.0.7.
				string strversion = VerMaior.Text.Trim() + "." + VerMenor.Text.Trim();
				if (VerRev.Text.Trim().Length > 0) {
					strversion += "." + VerRev.Text.Trim();
					if (VerBuild.Text.Trim().Length > 0) {
						strversion += "." + VerBuild.Text.Trim();
					}
				}
				edit.Attributes["Version"].Value = strversion;
				edit.Attributes["Author"].Value = TxtAuthor.Text.Trim();
				edit.Attributes["Description"].Value = TxtDesc.Text.Trim();
				edit.Attributes["Publisher"].Value = TxtPublisher.Text.Trim();
				// The four flags are written only when true and removed otherwise, matching the
				// reading side, where an absent attribute reads as false.
				if (ChkHubType1.IsChecked.HasValue && ChkHubType1.IsChecked.Value) {
					if (edit.Attributes["HubType"] == null) {
						XmlAttribute att = xmlDoc.CreateAttribute("HubType");
						att.Value = "1";
						edit.Attributes.Append(att);
					}
					else { edit.Attributes["HubType"].Value = "1"; }
				}
				else { if (edit.Attributes["HubType"] != null) { edit.Attributes.Remove(edit.Attributes["HubType"]); } }
				if (ChkIsBeta.IsChecked.HasValue && ChkIsBeta.IsChecked.Value) {
					if (edit.Attributes["IsBeta"] == null) {
						XmlAttribute att = xmlDoc.CreateAttribute("IsBeta");
						att.Value = Boolean.TrueString.ToLower();
						edit.Attributes.Append(att);
					}
					else { edit.Attributes["IsBeta"].Value = Boolean.TrueString.ToLower(); }
				}
				else { if (edit.Attributes["IsBeta"] != null) { edit.Attributes.Remove(edit.Attributes["IsBeta"]); } }
				if (ChkHasSettings.IsChecked.HasValue && ChkHasSettings.IsChecked.Value) {
					if (edit.Attributes["HasSettings"] == null) {
						XmlAttribute att = xmlDoc.CreateAttribute("HasSettings");
						att.Value = Boolean.TrueString.ToLower();
						edit.Attributes.Append(att);
					}
					else { edit.Attributes["HasSettings"].Value = Boolean.TrueString.ToLower(); }
				}
				else { if (edit.Attributes["HasSettings"] != null) { edit.Attributes.Remove(edit.Attributes["HasSettings"]); } }
				if (ChkSingleInst.IsChecked.HasValue && ChkSingleInst.IsChecked.Value) {
					if (edit.Attributes["SingleInstanceHost"] == null) {
						XmlAttribute att = xmlDoc.CreateAttribute("SingleInstanceHost");
						att.Value = Boolean.TrueString.ToLower();
						edit.Attributes.Append(att);
					}
					else { edit.Attributes["SingleInstanceHost"].Value = Boolean.TrueString.ToLower(); }
				}
				else { if (edit.Attributes["SingleInstanceHost"] != null) { edit.Attributes.Remove(edit.Attributes["SingleInstanceHost"]); } }
				// BitsPerPixel is written only for 32; with 16 selected the attribute is removed.
				if (opt32pixel.IsChecked.HasValue && opt32pixel.IsChecked.Value) {
					if (edit.Attributes["BitsPerPixel"] == null) {
						XmlAttribute att = xmlDoc.CreateAttribute("BitsPerPixel");
						att.Value = "32";
						edit.Attributes.Append(att);
					}
					else { edit.Attributes["BitsPerPixel"].Value = "32"; }
				}
				else { if (edit.Attributes["BitsPerPixel"] != null) { edit.Attributes.Remove(edit.Attributes["BitsPerPixel"]); } }

				// Update Icon Path
				edit = xmlDoc.GetElementsByTagName("IconPath")[0];
				edit.InnerText = CboIconAppp.Text;

				// Update Capabilities
				edit = xmlDoc.GetElementsByTagName("Capabilities")[0];
				// RemoveAll clears the element's children and attributes; a Capability element is
				// then appended for each ticked box, in the fixed order of the code below rather
				// than the manifest's order.
				edit.RemoveAll();
				if (ChkGamerSrv.IsChecked.HasValue) {
					if (ChkGamerSrv.IsChecked.Value) {
						XmlNode capability = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
						XmlAttribute capabilityName = xmlDoc.CreateAttribute("Name");
						capabilityName.Value = Util.Constants.IdCapGamerservices;
						capability.Attributes.Append(capabilityName);
						edit.AppendChild(capability);
					}
				}
				if (ChkIdentDevive.IsChecked.HasValue) {
					if (ChkIdentDevive.IsChecked.Value) {
						XmlNode capability = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
						XmlAttribute capabilityName = xmlDoc.CreateAttribute("Name");
						capabilityName.Value = Util.Constants.IdCapIdentityDevice;
						capability.Attributes.Append(capabilityName);
						edit.AppendChild(capability);
					}
				}
				if (ChkIdentUser.IsChecked.HasValue) {
					if (ChkIdentUser.IsChecked.Value) {
						XmlNode capability = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
						XmlAttribute capabilityName = xmlDoc.CreateAttribute("Name");
						capabilityName.Value = Util.Constants.IdCapIdentityUser;
						capability.Attributes.Append(capabilityName);
						edit.AppendChild(capability);
					}
				}
				if (ChkLocation.IsChecked.HasValue) {
					if (ChkLocation.IsChecked.Value) {
						XmlNode capability = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
						XmlAttribute capabilityName = xmlDoc.CreateAttribute("Name");
						capabilityName.Value = Util.Constants.IdCapLocation;
						capability.Attributes.Append(capabilityName);
						edit.AppendChild(capability);
					}
				}
				if (ChkMediaLib.IsChecked.HasValue) {
					if (ChkMediaLib.IsChecked.Value) {
						XmlNode capability = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
						XmlAttribute capabilityName = xmlDoc.CreateAttribute("Name");
						capabilityName.Value = Util.Constants.IdCapMedialib;
						capability.Attributes.Append(capabilityName);
						edit.AppendChild(capability);
					}
				}
				if (ChkMicrophone.IsChecked.HasValue) {
					if (ChkMicrophone.IsChecked.Value) {
						XmlNode capability = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
						XmlAttribute capabilityName = xmlDoc.CreateAttribute("Name");
						capabilityName.Value = Util.Constants.IdCapMicrophone;
						capability.Attributes.Append(capabilityName);
						edit.AppendChild(capability);
					}
				}
				if (ChkNetworking.IsChecked.HasValue) {
					if (ChkNetworking.IsChecked.Value) {
						XmlNode capability = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
						XmlAttribute capabilityName = xmlDoc.CreateAttribute("Name");
						capabilityName.Value = Util.Constants.IdCapNetworking;
						capability.Attributes.Append(capabilityName);
						edit.AppendChild(capability);
					}
				}
				if (ChkPhoneDialer.IsChecked.HasValue) {
					if (ChkPhoneDialer.IsChecked.Value) {
						XmlNode capability = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
						XmlAttribute capabilityName = xmlDoc.CreateAttribute("Name");
						capabilityName.Value = Util.Constants.IdCapPhonedialer;
						capability.Attributes.Append(capabilityName);
						edit.AppendChild(capability);
					}
				}
				if (ChkPushNotif.IsChecked.HasValue) {
					if (ChkPushNotif.IsChecked.Value) {
						XmlNode capability = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
						XmlAttribute capabilityName = xmlDoc.CreateAttribute("Name");
						capabilityName.Value = Util.Constants.IdCapPushNotification;
						capability.Attributes.Append(capabilityName);
						edit.AppendChild(capability);
					}
				}
				if (ChkSensor.IsChecked.HasValue) {
					if (ChkSensor.IsChecked.Value) {
						XmlNode capability = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
						XmlAttribute capabilityName = xmlDoc.CreateAttribute("Name");
						capabilityName.Value = Util.Constants.IdCapSensors;
						capability.Attributes.Append(capabilityName);
						edit.AppendChild(capability);
					}
				}
				if (ChkWebBrowser.IsChecked.HasValue) {
					if (ChkWebBrowser.IsChecked.Value) {
						XmlNode capability = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
						XmlAttribute capabilityName = xmlDoc.CreateAttribute("Name");
						capabilityName.Value = Util.Constants.IdCapWebbrowsercomponent;
						capability.Attributes.Append(capabilityName);
						edit.AppendChild(capability);
					}
				}
				if (ChkCamera.IsChecked.HasValue) {
					if (ChkCamera.IsChecked.Value) {
						XmlNode capability = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
						XmlAttribute capabilityName = xmlDoc.CreateAttribute("Name");
						capabilityName.Value = Util.Constants.IdCapIsvCamera;
						capability.Attributes.Append(capabilityName);
						edit.AppendChild(capability);
					}
				}
				if (ChkContacts.IsChecked.HasValue) {
					if (ChkContacts.IsChecked.Value) {
						XmlNode capability = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
						XmlAttribute capabilityName = xmlDoc.CreateAttribute("Name");
						capabilityName.Value = Util.Constants.IdCapContacts;
						capability.Attributes.Append(capabilityName);
						edit.AppendChild(capability);
					}
				}
				if (ChkAppointments.IsChecked.HasValue) {
					if (ChkAppointments.IsChecked.Value) {
						XmlNode capability = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
						XmlAttribute capabilityName = xmlDoc.CreateAttribute("Name");
						capabilityName.Value = Util.Constants.IdCapAppointments;
						capability.Attributes.Append(capabilityName);
						edit.AppendChild(capability);
					}
				}

				// Update DefaultTask
				edit = xmlDoc.GetElementsByTagName("DefaultTask")[0];
				edit.Attributes["NavigationPage"].Value = CboNavPage.Text;
				// Update PrimaryToken
				edit = xmlDoc.GetElementsByTagName("PrimaryToken")[0];
				edit.Attributes["TokenID"].Value = TxtTokenID.Text.Trim();

				// Only the BackgroundImageURI, Count and Title elements of TemplateType5 are
				// changed; its other children are left as they are.
				edit = xmlDoc.GetElementsByTagName("TemplateType5")[0];
				foreach (XmlNode noAppTlType in edit.ChildNodes) {
					if (noAppTlType.NodeType == XmlNodeType.Element && noAppTlType.Name == "BackgroundImageURI") {
						noAppTlType.InnerText = CboIconBg.Text;
					}
					else if (noAppTlType.NodeType == XmlNodeType.Element && noAppTlType.Name == "Count") {
						noAppTlType.InnerText = TxtTileCount.Text.Trim();
					}
					else if (noAppTlType.NodeType == XmlNodeType.Element && noAppTlType.Name == "Title") {
						noAppTlType.InnerText = TxtTileTitle.Text.Trim();
					}
				}

				// save update in file manifes
				// Find in file in editor
				Documents docs = _dte.Documents;
				IEnumerator enumdocs = docs.GetEnumerator();
				Document docEdit = null;
				// Same lookup as in CboProjectsSelectionChanged: an open document with the stored
				// manifest path first, the project's manifest item second; the one found is
				// activated.
				while (enumdocs.MoveNext()) {
					var doc = (Document)enumdocs.Current;
					if (doc.FullName != _sourceProjects[(string)CboProjects.SelectedItem]) { continue; }
					docEdit = doc;
					docEdit.Activate();
					break;
				}

				if (docEdit == null) {
					IEnumerator enumitens = _seletedProject.ProjectItems.GetEnumerator();
					while (enumitens.MoveNext()) {
						ProjectItem item = Common.GetManifestWp((ProjectItem)enumitens.Current);
						if (item == null) { continue; }
						item.Open();
						docEdit = item.Document;
						docEdit.Activate();
						break;
					}
				}

				if (docEdit == null) {
					errsave = true;
					MessageBox.Show(WindowsPhoneToolbox.Resources.ManifNotFound,
						WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Error);
				}
				else {
					var docWriterSettings = new XmlWriterSettings() {
						Indent = true,
						IndentChars = "\t",
						OmitXmlDeclaration = true,
						NewLineOnAttributes = false
					};
					var strBuilder = new StringBuilder();
					XmlWriter xmlWriter = XmlWriter.Create(strBuilder, docWriterSettings);
					xmlDoc.WriteContentTo(xmlWriter);
					xmlWriter.Flush();
					var selec = (EnvDTE.TextSelection) docEdit.Selection;
					selec.SelectAll();
					selec.Insert(strBuilder.ToString(), (int) vsInsertFlags.vsInsertFlagsContainNewText);                
					selec.GotoLine(1, false);
					docEdit.Save();
					docEdit.Activate();
					xmlWriter.Close();
				}
			}
			catch (Exception ex) {
				errsave = true;
				MessageBox.Show(WindowsPhoneToolbox.Resources.ErrSavingFileManif + ex,
					WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			IsEnabled = true;
			Cursor = cursor;
			WaitReading.Visibility = Visibility.Hidden;
			WaitReading.Text = WaitReading.Tag.ToString();
			// After a successful save, the list is either reloaded or the selection is cleared,
			// which in turn clears the form. After an error the form is kept as it was, and Save
			// is enabled again for another try.
			if (!errsave) {
				if (_refreshAfterEndEdit) {
					_refreshAfterEndEdit = false;
					LoadProjects();
				}
				else {
					CboProjects.SelectedIndex = -1;
				}
			}
			else { BntSave.IsEnabled = true; }
			IsEnabled = true;
		}

		/// <summary>
		/// Checked: the tile title copies the title and is locked. Unchecked: it becomes editable
		/// and keeps its current text.
		/// </summary>
		private void ChkUpdTileClick(object sender, RoutedEventArgs e) {
			if (ChkUpdTile.IsChecked.HasValue) {
				if (ChkUpdTile.IsChecked.Value) {
					TxtTileTitle.IsEnabled = false;
					TxtTileTitle.Text = TxtTitle.Text;
					return;
				}
			}
			TxtTileTitle.IsEnabled = true;
		}

		/// <summary>
		/// Trims on every change; setting Text raises TextChanged again only when trimming changed
		/// it, and the second pass finds it trimmed. Example: with both boxes checked, title Notes
		/// gives tile title Notes and token NotesToken. An empty title marks the box and the first
		/// character typed removes the mark.
		/// </summary>
		private void TxtTitleTextChanged(object sender, TextChangedEventArgs e) {
			TxtTitle.Text = TxtTitle.Text.Trim();
			if (ChkUpdTile.IsChecked.HasValue) {
				if (ChkUpdTile.IsChecked.Value) { TxtTileTitle.Text = TxtTitle.Text; }
			}
			if (ChkUpdToken.IsChecked.HasValue) {
				if (ChkUpdToken.IsChecked.Value) { TxtTokenID.Text = TxtTitle.Text + "Token"; }
			}
			if (TxtTitle.Text.Length == 0) {
				AddAdorneErr(TxtTitle);
			}
			else {
				RemoveAdorneErr(TxtTitle);
			}
		}

		/// <summary>
		/// Entries are matched by control Name, not by reference.
		/// </summary>
		private bool ExistAdorneErr(Control control) {
			return _adorneErroControls.Any(c => c.ControlErr.Name == control.Name);
		}

		/// <summary>
		/// Restores the saved border brush of the last entry for this control and drops that entry;
		/// a control not listed is left alone.
		/// </summary>
		private void RemoveAdorneErr(Control control) {
			AdorneLst delAdorne = _adorneErroControls.FindLast(c => c.ControlErr.Name == control.Name);
			if (delAdorne == null) { return; }
			control.BorderBrush = delAdorne.DefaultBrush;
			_adorneErroControls.Remove(delAdorne);
		}

		/// <summary>
		/// Unlike AdorneErroUiElement, an already listed control is painted red again if its brush
		/// changed meanwhile; a new entry keeps the brush the control had before.
		/// </summary>
		private void AddAdorneErr(Control control) {
			if(_adorneErroControls.Any(c=>c.ControlErr.Name == control.Name)) {				
				if (control.BorderBrush != null && control.BorderBrush != Brushes.Red) {
					control.BorderBrush = Brushes.Red;
				}
			}
			else {
				var itemLst = new AdorneLst {
					DefaultBrush = control.BorderBrush
				};
				control.BorderBrush = Brushes.Red;
				itemLst.ControlErr = control;
				_adorneErroControls.Add(itemLst);
			}
		}

		/// <summary>
		/// Checked: the token becomes the title plus Token, or empty when the title is empty, which
		/// then marks the token box, and the box is locked. Unchecked: the box becomes editable.
		/// </summary>
		private void ChkUpdTokenClick(object sender, RoutedEventArgs e) {
			if (ChkUpdToken.IsChecked.HasValue) {
				if (ChkUpdToken.IsChecked.Value) {
					TxtTokenID.IsEnabled = false;
					TxtTokenID.Text = TxtTitle.Text.Trim().Length == 0
						                  ? string.Empty
						                  : TxtTitle.Text + "Token";
					return;
				}
			}
			TxtTokenID.IsEnabled = true;
		}

		/// <summary>
		/// Preview input handler: setting Handled rejects any input that
		/// Common.AreAllValidNumericChars refuses, so that input never reaches the version part.
		/// </summary>
		private void VersionTextInput(object sender, TextCompositionEventArgs e) {
			e.Handled = !Common.AreAllValidNumericChars(e.Text);
			base.OnPreviewTextInput(e);
		}

		/// <summary>
		/// Same filter for the tile count; its 0 to 99 range is only checked when a manifest is
		/// loaded.
		/// </summary>
		private void TxtTileCountTextInput(object sender, TextCompositionEventArgs e) {
			e.Handled = !Common.AreAllValidNumericChars(e.Text);
			base.OnPreviewTextInput(e);
		}

		/// <summary>
		/// Shows the text stored by the last failed load; with nothing stored the button only hides
		/// itself.
		/// </summary>
		private void BntErroClick(object sender, RoutedEventArgs e) {
			if (_errsFromManifest.Length == 0) {
				BntErro.Visibility = Visibility.Hidden;
				return;
			}
			MessageBox.Show(WindowsPhoneToolbox.Resources.LastErr + _errsFromManifest,
				WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		/// <summary>
		/// Keeps _isVisible in step with IsVisible. The list is reloaded only when the control goes
		/// from hidden to visible with no project selected, so a form being edited survives being
		/// hidden and shown again.
		/// </summary>
		private void UserControlIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			_isVisible = (bool)e.NewValue;
			if (!((bool)e.OldValue) && ((bool)e.NewValue) && CboProjects.SelectedIndex == -1) {
				Refreshprojects();
				return;
			}
		}

		/// <summary>
		/// Puts back every saved brush before emptying the list.
		/// </summary>
		private void ClearAdorneErroUiElement() {
			foreach (AdorneLst adorneItem in _adorneErroControls) {
				adorneItem.ControlErr.BorderBrush = adorneItem.DefaultBrush;
			}
			_adorneErroControls.Clear();
		}

		/// <summary>
		/// Adds an entry only when the control is not marked yet. ShowInfoManifest can mark ExpMore,
		/// ExpTile or ExpCap for several faults, and one removal must then unmark it.
		/// </summary>
		private void AdorneErroUiElement(Control control) {
			if (ExistAdorneErr(control)) { return; }
			var itemLst = new AdorneLst {
				DefaultBrush = control.BorderBrush
			};
			control.BorderBrush = Brushes.Red;
			itemLst.ControlErr = control;
			_adorneErroControls.Add(itemLst);
		}

		#region Implementation of INotifyPropertyChanged		
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged so the XAML bindings read the named property again; with no
		/// listener nothing happens.
		/// </summary>
		private void NotifyPropertyChanged(string property) {
			if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(property)); }
		}				
		#endregion

		/// <summary>
		/// TxtTokenID, TxtAuthor, TxtDesc, TxtPublisher, VerMaior and VerMenor follow the same
		/// pattern: trim, mark when empty, unmark otherwise.
		/// </summary>
		private void TxtTokenIdTextChanged(object sender, TextChangedEventArgs e) {
			TxtTokenID.Text = TxtTokenID.Text.Trim();
			if (TxtTokenID.Text.Length == 0) {
				AddAdorneErr(TxtTokenID);
			}
			else {
				RemoveAdorneErr(TxtTokenID);
			}
		}

		private void TxtAuthorTextChanged(object sender, TextChangedEventArgs e) {
			TxtAuthor.Text = TxtAuthor.Text.Trim();
			if (TxtAuthor.Text.Length == 0) {
				AddAdorneErr(TxtAuthor);
			}
			else {
				RemoveAdorneErr(TxtAuthor);
			}
		}

		private void TxtDescTextChanged(object sender, TextChangedEventArgs e) {
			TxtDesc.Text = TxtDesc.Text.Trim();
			if (TxtDesc.Text.Length == 0) {
				AddAdorneErr(TxtDesc);
			}
			else {
				RemoveAdorneErr(TxtDesc);
			}
		}

		private void TxtPublisherTextChanged(object sender, TextChangedEventArgs e) {
			TxtPublisher.Text = TxtPublisher.Text.Trim();
			if (TxtPublisher.Text.Length == 0) {
				AddAdorneErr(TxtPublisher);
			}
			else {
				RemoveAdorneErr(TxtPublisher);
			}
		}

		private void VerMaiorTextChanged(object sender, TextChangedEventArgs e) {
			VerMaior.Text = VerMaior.Text.Trim();
			if (VerMaior.Text.Length == 0) {
				AddAdorneErr(VerMaior);
			}
			else {
				RemoveAdorneErr(VerMaior);
			}

		}

		private void VerMenorTextChanged(object sender, TextChangedEventArgs e) {
			VerMenor.Text = VerMenor.Text.Trim();
			if (VerMenor.Text.Length == 0) {
				AddAdorneErr(VerMenor);
			}
			else {
				RemoveAdorneErr(VerMenor);
			}

		}

		/// <summary>
		/// A combo with no selection, including one left empty because the manifest value was not
		/// in its list, is marked.
		/// </summary>
		private void CboIconApppSelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (CboIconAppp.SelectedIndex < 0) { AddAdorneErr(CboIconAppp); }
			else { RemoveAdorneErr(CboIconAppp); }
		}

		private void CboNavPageSelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (CboNavPage.SelectedIndex < 0) { AddAdorneErr(CboNavPage); }
			else { RemoveAdorneErr(CboNavPage); }
		}

		/// <summary>
		/// The ExpTile mark is removed only when both tile values are valid: a count is present and
		/// a background image is selected. CboIconBgSelectionChanged checks the same pair from the
		/// other side.
		/// </summary>
		private void TxtTileCountTextChanged(object sender, TextChangedEventArgs e) {
			TxtTileCount.Text = TxtTileCount.Text.Trim();
			if (TxtTileCount.Text.Length == 0) {
				AddAdorneErr(TxtTileCount);
			}
			else {
				RemoveAdorneErr(TxtTileCount);
				if (CboIconBg.SelectedIndex >= 0) {
					RemoveAdorneErr(ExpTile);
				}
			}
		}

		/// <summary>
		/// The tile title is only trimmed; it is never marked.
		/// </summary>
		private void TxtTileTitleTextChanged(object sender, TextChangedEventArgs e) {
			TxtTileTitle.Text = TxtTileTitle.Text.Trim();			
		}

		private void CboIconBgSelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (CboIconBg.SelectedIndex < 0) {
				AddAdorneErr(CboIconBg);
			}
			else {
				RemoveAdorneErr(CboIconBg);
				if (TxtTileCount.Text.Length > 0) {
					RemoveAdorneErr(ExpTile);
				}
			}
		}

		/// <summary>
		/// Choosing either bits-per-pixel option clears the marks of both, then the ExpMore mark if
		/// nothing inside it is still marked.
		/// </summary>
		private void Opt32PixelChecked(object sender, RoutedEventArgs e) {
			RemoveAdorneErr(opt32pixel);
			RemoveAdorneErr(opt16pixel);
			ValidateExpMore();
		}

		private void Opt16PixelChecked(object sender, RoutedEventArgs e) {
			RemoveAdorneErr(opt32pixel);
			RemoveAdorneErr(opt16pixel);
			ValidateExpMore();
		}

		/// <summary>
		/// ExpMore keeps its mark while any of its six controls is marked.
		/// </summary>
		private void ValidateExpMore() {
			if (ExistAdorneErr(ChkHasSettings) ||
			    ExistAdorneErr(ChkIsBeta) ||
			    ExistAdorneErr(ChkSingleInst) ||
			    ExistAdorneErr(ChkHubType1) ||
			    ExistAdorneErr(opt32pixel) ||
			    ExistAdorneErr(opt16pixel)) {
				return;
			}
			RemoveAdorneErr(ExpMore);
		}

		/// <summary>
		/// Handler for the boxes inside ExpMore: any event it receives clears the sender's mark.
		/// </summary>
		private void ChkInExpMore(object sender, RoutedEventArgs e) {
			RemoveAdorneErr((CheckBox)sender);
			ValidateExpMore();
		}

		/// <summary>
		/// Expanding ExpCap clears its mark, which only an unknown capability name sets.
		/// </summary>
		private void ExpCapExpanded(object sender, RoutedEventArgs e) {
			RemoveAdorneErr(ExpCap);
		}

		/// <summary>
		/// Clearing the revision also clears the build, because a build is only written after a
		/// revision. Both are optional, so a mark goes once the field is empty or all digits.
		/// </summary>
		private void VerRevTextChanged(object sender, TextChangedEventArgs e) {
			VerRev.Text = VerRev.Text.Trim();
			if (VerRev.Text.Length == 0) { VerBuild.Text = string.Empty; }
			if (Common.AreAllValidNumericChars(VerRev.Text)) { RemoveAdorneErr(VerRev); }
		}

		/// <summary>
		/// Typing a build while the revision is empty fills the revision with 0, because the saved
		/// version includes the build only after a revision. Example: 1, 2, empty, 7 becomes 1, 2,
		/// 0, 7 and saves as 1.2.0.7.
		/// </summary>
		private void VerBuildTextChanged(object sender, TextChangedEventArgs e) {
			VerBuild.Text = VerBuild.Text.Trim();
			if (Common.AreAllValidNumericChars(VerBuild.Text)) { RemoveAdorneErr(VerBuild); }
			if (VerBuild.Text.Length > 0) {
				if (VerRev.Text.Trim().Length == 0) {
					VerRev.Text = "0";
				}
			}
		}

		/// <summary>
		/// Reloads the image list of the selected project; does nothing while either icon combo is
		/// disabled, as when no project is loaded or a reload is under way.
		/// </summary>
		private void RefreshIconsMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if (!CboIconAppp.IsEnabled || !CboIconBg.IsEnabled) { return; }
			WaitReading.Visibility = Visibility.Visible;
			CboIconAppp.IsEnabled = false;
			CboIconBg.IsEnabled = false;
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(BackgroundChangeIcons));
		}

		/// <summary>
		/// Reading _seletedProject.Name throws when no project is loaded, which re-enables the
		/// combos and shows the message. The combo texts are saved before the item sources change
		/// and set again afterwards.
		/// </summary>
		private void BackgroundChangeIcons() {
			Cursor cursor = Cursor;
			Cursor = Cursors.Wait;
			try {
				string name = _seletedProject.Name;
			}
			catch (Exception ex) {
				WaitReading.Visibility = Visibility.Hidden;
				CboIconAppp.IsEnabled = true;
				CboIconBg.IsEnabled = true;
				Cursor = cursor;
				MessageBox.Show(ex.Message,
					WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			string lastValueIconapp = CboIconAppp.Text;
			string lastvalueiconbg = CboIconBg.Text;
			_imagesSeletedProject = Common.GetListFilesFromProject(_seletedProject, ".PNG", ".JPG", ".JPEG", ".BMP");
			CboIconAppp.ItemsSource = _imagesSeletedProject;
			CboIconAppp.Text = lastValueIconapp;
			CboIconBg.ItemsSource = _imagesSeletedProject;
			CboIconBg.Text = lastvalueiconbg;
			WaitReading.Visibility = Visibility.Hidden;
			CboIconAppp.IsEnabled = true;
			CboIconBg.IsEnabled = true;
			Cursor = cursor;
		}

		/// <summary>
		/// Same as the icon reload, for the XAML page list and CboNavPage.
		/// </summary>
		private void RefreshNavPgMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if (!CboNavPage.IsEnabled) { return; }
			WaitReading.Visibility = Visibility.Visible;
			CboNavPage.IsEnabled = false;
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(BackgroundChangePageNav));
		}

		private void BackgroundChangePageNav() {
			Cursor cursor = Cursor;
			Cursor = Cursors.Wait;
			try {
				string name = _seletedProject.Name;
			}
			catch (Exception ex) {
				WaitReading.Visibility = Visibility.Hidden;
				CboNavPage.IsEnabled = true;
				Cursor = cursor;
				MessageBox.Show(ex.Message,
					WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			string lastValuenavpg = CboNavPage.Text;
			_fileXamlseletedProject = Common.GetListFilesFromProject(_seletedProject, ".XAML");
			CboNavPage.ItemsSource = _fileXamlseletedProject;
			CboNavPage.Text = lastValuenavpg;
			WaitReading.Visibility = Visibility.Hidden;
			CboNavPage.IsEnabled = true;
			Cursor = cursor;
		}

		/// <summary>
		/// Shows the sender TextBlock in bold while the pointer is over it; RefreshMouseLeave sets
		/// it back to normal.
		/// </summary>
		private void RefreshMouseEnter(object sender, MouseEventArgs e) {
			((TextBlock) sender).FontWeight = FontWeights.Bold;
		}

		private void RefreshMouseLeave(object sender, MouseEventArgs e) {
			((TextBlock) sender).FontWeight = FontWeights.Normal;
		}
	}
}
