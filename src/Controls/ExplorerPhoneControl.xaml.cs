/*
 * Shows the isolated storage of one phone application as a checkable tree and reports the user's
 * actions as IsoExplorerCommand routed events. Setting Application rebuilds the tree from
 * WPhoneDevice.GetIsoFiles and keeps the returned IsoFilesView tree in _isoFiles. Each tree item's
 * Tag holds the Id of its data node, which is how check changes, context menus and menu clicks
 * find that node again. Check changes are copied into the nodes' Seleted flags and spread down to
 * children and up to parents. The selection actions and the refresh button raise the same event
 * with the whole tree or a new root node. One checkbox value is kept between runs as an
 * XML-serialized Boolean in a file under local application data.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WindowsPhoneToolbox.Util;
using Microsoft.SmartDevice.Connectivity;
using System.Xml.Serialization;

namespace WindowsPhoneToolbox.Controls
{
    public partial class ExplorerPhoneControl
    {
        /// <summary>
        /// Bubbling routed event used for every command this control reports, so any ancestor
        /// element can handle it; the args raised are ExplorerPhoneEvent instances carrying a node,
        /// a command string and _application.
        /// </summary>
        public static readonly RoutedEvent IsoExplorerEvent = EventManager.RegisterRoutedEvent("IsoExplorerCommand", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExplorerPhoneControl));
        /// <summary>
        /// Root of the data tree for the current application; the checks, menus and events all walk
        /// it by Id, and it is null after a load with an empty application.
        /// </summary>
        IsoFilesView _isoFiles;
        /// <summary>
        /// Text form of the application's product Guid; LoadFiles passes it to new Guid, so text
        /// that is not a Guid makes the load throw there.
        /// </summary>
        string _application;
        public ExplorerPhoneControl()
        {
            InitializeComponent();
            // The selection panel stays hidden until a check change shows it.
            StackSeleted.Visibility = Visibility.Collapsed;
            // Restores the checkbox from disk; FolderData creates the settings folder on the first
            // run.
            ReadSetting();
        }

        void ShowDateUpdate()
        {
            // The date and time are appended to the LastUpdate label text, which LoadFiles first
            // sets on its own.
            DateUpdate.Text = WindowsPhoneToolbox.Resources.LastUpdate + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
        }
        public event RoutedEventHandler IsoExplorerCommand
        {
            add { AddHandler(IsoExplorerEvent, value); }
            remove { RemoveHandler(IsoExplorerEvent, value); }
        }
        /// <summary>
        /// Setting a value reloads the tree at once, even when the value has not changed; the tree
        /// is disabled while LoadFiles runs.
        /// </summary>
        public string Application
        {
            get
            {
                return _application;
            }
            set
            {
                _application = value;
                TreeView.IsEnabled = false;
                LoadFiles();
                TreeView.IsEnabled = true;
            }
        }
        /// <summary>
        /// Clears the tree and rebuilds it from the device: connection check, file listing, title
        /// lookup, then one root item with its children added recursively.
        /// </summary>
        void LoadFiles()
        {
            TreeView.Items.Clear();
            StackSeleted.Visibility = Visibility.Collapsed;
            DateUpdate.Text = WindowsPhoneToolbox.Resources.LastUpdate;
            // When the device is gone, a message is shown and the method returns with the tree
            // already cleared and _isoFiles left from the previous load.
            if (WPhoneDevice.CurrentDevice == null || (WPhoneDevice.CurrentDevice != null && !WPhoneDevice.CurrentDevice.IsConnected()))
            {
                MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            _isoFiles = null;
            if (String.IsNullOrEmpty(_application)) return;
            
            _isoFiles = WPhoneDevice.GetIsoFiles(_application);
            ShowDateUpdate();
            // The product ID is the fallback name when neither the title nor the cached deployment
            // list provides one.
            RemoteApplication app = WPhoneDevice.CurrentDevice.GetApplication(new Guid(_application));
            string productname = app.ProductID.ToString();
            // Reading Title can throw, so the catch looks the application up by Guid string in the
            // saved deployment list and keeps the product ID when nothing matches.
            try
            {
                if (!string.IsNullOrEmpty(app.Title))
                    productname = app.Title;
            }
            catch
            {
                WpDeployApplication f =
                    WpIsolateSaveData.Current.WpApplication.Find(a => a.Guid == app.ProductID.ToString());
                if (f != null) productname = f.Title;
            }
            // The root's Tag is the Id of the top data node, so checking the root marks that node
            // too.
            TreeViewWithIcons root = new TreeViewWithIcons
            {
                HeaderText = productname,
                Icon = new BitmapImage(new Uri(Constants.RootResource + Constants.ApplicationIcon, UriKind.RelativeOrAbsolute)),
                IconHeight = 16,
                IconWidth = 16,
                Tag = _isoFiles.Id
            };
            TreeView.Items.Add(root);
            // With no files, the root gets only the menu handlers and not ChangeCheckItem, so
            // checking it changes nothing in _isoFiles.
            if (_isoFiles.Files == null)
            {
                root.MouseRightButtonUp += DirectoryMouseRightButtonUp;
                root.PreviewMouseRightButtonDown += PreviewDirectoryMouseRightButtonDown;
                root.ExpandSubtree();
                return;
            }

            foreach (IsoFilesView isof in _isoFiles.Files)
            {
                if (isof.IsDiretory)
                    AddDirectory(root, isof);
                else
                    AddFile(root, isof);
            }
            root.MouseRightButtonUp += DirectoryMouseRightButtonUp;
            root.PreviewMouseRightButtonDown += PreviewDirectoryMouseRightButtonDown;
            root.ChangeCheckItem += TreeChangeCheckItem;
            root.ExpandSubtree();
        }

        /// <summary>
        /// After a check change cascades, the root's tri-state decides the selection panel: null (a
        /// mixed tree) or true shows it, false hides it. Items[0] is the root because LoadFiles
        /// adds only that item.
        /// </summary>
        void TreeChangeCheckItem(object sender, RoutedEventArgs e)
        {
            TreeViewWithIcons item = ((TreeViewCheckClickEvent)e).TreeItem;
            SetIsChecked(item, true, true);
            var root = (TreeViewWithIcons)TreeView.Items[0];
            if (root.Checked == null)
                StackSeleted.Visibility = Visibility.Visible;
            else
                StackSeleted.Visibility = root.Checked.Value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// With updateChildren, normalizes the item's own state, copies it into _isoFiles and
        /// pushes it to every descendant; the recursive call passes updateParent false, so the
        /// upward walk runs only once, from the item first clicked. Example: checking folder F with
        /// file a and subfolder b holding c sets F, a and b, and the recursion on b sets c.
        /// </summary>
        void SetIsChecked(TreeViewWithIcons item, bool updateChildren, bool updateParent)
        {
            if (updateChildren)
            {
                // A null (mixed) state becomes false here, because a pushed-down value must be
                // true or false.
                item.Checked = item.Checked.HasValue && item.Checked.Value;
                CheckedisoFile(_isoFiles, item.Tag.ToString(), item.Checked.Value);
                foreach (var subItem in item.Items)
                {
                    var treeViewItem = (TreeViewWithIcons)subItem;
                    treeViewItem.Checked = item.Checked.Value;
                    CheckedisoFile(_isoFiles, treeViewItem.Tag.ToString(), treeViewItem.Checked.Value);
                    if (treeViewItem.Items.Count > 0)
                        SetIsChecked(treeViewItem, true, false);
                }
            }
            // For the root, Parent is the TreeView itself, so the cast yields null and the walk
            // upward ends.
            if (updateParent && item.Parent != null)
            {
                var parentItem = item.Parent as TreeViewWithIcons;
                if (parentItem != null) VerifyCheckState(parentItem);
            }
        }

        /// <summary>
        /// Derives a folder's tri-state from its direct children: all equal gives that value, any
        /// difference gives null. Example: children true, true, false give null. A folder with no
        /// children ends up null. Then repeats the same check on each ancestor.
        /// </summary>
        void VerifyCheckState(TreeViewWithIcons item)
        {
            bool? state = null;
            for (int i = 0; i < item.Items.Count; i++)
            {
                var current = ((TreeViewWithIcons)item.Items[i]).Checked;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            item.Checked = state;
            // Only an explicit false clears the folder's Seleted flag; a mixed (null) folder is
            // marked selected just like a fully checked one.
            if (item.Checked != null && !item.Checked.Value)
                CheckedisoFile(_isoFiles, item.Tag.ToString(), false);
            else
                CheckedisoFile(_isoFiles, item.Tag.ToString(), true);

            if (item.Parent != null)
            {
                var parentItem = item.Parent as TreeViewWithIcons;
                if (parentItem != null) VerifyCheckState(parentItem);
            }
        }

        /// <summary>
        /// Pressing the right button focuses and selects the item before the button-up handler
        /// builds its menu, so TreeView.SelectedItem is the clicked item when ShowDirMenu and the
        /// menu clicks read it.
        /// </summary>
        static void PreviewDirectoryMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            item.Focus();
            item.IsSelected = true;
        }

        /// <summary>
        /// Builds a folder item and its whole subtree depth first before adding it to the parent.
        /// The chosen icon path is also written back into the data node's Icon.
        /// </summary>
        void AddDirectory(ItemsControl root, IsoFilesView item)
        {
            item.Icon = GetIcon(item);
            TreeViewWithIcons subRoot = new TreeViewWithIcons
            {
                HeaderText = item.Name,
                Icon = new BitmapImage(new Uri(Constants.RootResource + item.Icon, UriKind.RelativeOrAbsolute)),
                IconHeight = 16,
                IconWidth = 16,
                Tag = item.Id
            };
            // A folder whose Files is null becomes an empty folder item.
            if (item.Files != null)
            {
                foreach (IsoFilesView isof in item.Files)
                {
                    if (isof.IsDiretory)
                        AddDirectory(subRoot, isof);
                    else
                        AddFile(subRoot, isof);
                }
            }
            root.Items.Add(subRoot);
            subRoot.MouseRightButtonUp += DirectoryMouseRightButtonUp;
            subRoot.PreviewMouseRightButtonDown += PreviewDirectoryMouseRightButtonDown;
            subRoot.ChangeCheckItem += TreeChangeCheckItem;
            subRoot.Expanded += RootOnExpanded;
            subRoot.Collapsed += RootOnCollapsed;
        }

        /// <summary>
        /// Swaps to the closed icon when the folder has children. Expanded and Collapsed bubble in
        /// WPF, so marking them handled keeps each ancestor folder's handler from firing and
        /// changing that folder's icon.
        /// </summary>
        static void RootOnCollapsed(object sender, RoutedEventArgs e)
        {
            var item = (TreeViewWithIcons)sender;
            if (item.Items.Count > 0)
                item.Icon = new BitmapImage(new Uri(Constants.RootResource + Constants.FolderClose, UriKind.RelativeOrAbsolute));
            e.Handled = true;
        }

        /// <summary>
        /// A folder without children keeps the closed icon even when expanded; Handled stops the
        /// event from reaching ancestor folders, as in RootOnCollapsed.
        /// </summary>
        static void RootOnExpanded(object sender, RoutedEventArgs e)
        {
            var item = (TreeViewWithIcons)sender;
            if (item.Items.Count > 0)
                item.Icon = new BitmapImage(new Uri(Constants.RootResource + Constants.FolderOpen, UriKind.RelativeOrAbsolute));
            else
                item.Icon = new BitmapImage(new Uri(Constants.RootResource + Constants.FolderClose, UriKind.RelativeOrAbsolute));
            e.Handled = true;
        }

        /// <summary>
        /// Builds a leaf item whose tooltip lists the name, the size formatted by
        /// Common.FormatBytes, and the created, written and accessed times.
        /// </summary>
        void AddFile(ItemsControl root, IsoFilesView item)
        {
            item.Icon = GetIcon(item);
            TreeViewWithIcons subRoot = new TreeViewWithIcons
            {
                HeaderText = item.Name,
                Icon = new BitmapImage(new Uri(Constants.RootResource + item.Icon, UriKind.RelativeOrAbsolute)),
                IconHeight = 16,
                IconWidth = 16,
                Tag = item.Id
            };
            var tooltip = WindowsPhoneToolbox.Resources.File1 + item.Name + "\n" + WindowsPhoneToolbox.Resources.Size + Common.FormatBytes(item.Length) + "\n" + WindowsPhoneToolbox.Resources.Created + item.DateCreated.ToShortDateString() + "  " + item.DateCreated.ToLongTimeString() + "\n" + WindowsPhoneToolbox.Resources.Written + item.DateWrite.ToShortDateString() + "  " + item.DateWrite.ToLongTimeString() + "\n" + WindowsPhoneToolbox.Resources.Accessed + item.DateAccess.ToShortDateString() + "  " + item.DateAccess.ToLongTimeString();
            subRoot.ToolTip = tooltip;
            subRoot.MouseRightButtonUp += FileMouseRightButtonUp;
            // Files select on MouseRightButtonDown, while folders use the preview event.
            subRoot.MouseRightButtonDown += PreviewFileMouseRightButtonDown;
            subRoot.ChangeCheckItem += TreeChangeCheckItem;
            root.Items.Add(subRoot);
        }

        static void PreviewFileMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            item.Focus();
            item.IsSelected = true;
        }

        /// <summary>
        /// Sets Seleted on the node whose Id equals id, checking the given node first and then
        /// descending depth first, looking at each child's Id before entering that child. Callers
        /// in this class ignore the returned node.
        /// </summary>
        static IsoFilesView CheckedisoFile(IsoFilesView isof, string id, bool value)
        {
            IsoFilesView ifound = null;
            if (isof.Id == id)
            {
                isof.Seleted = value;
                return isof;
            }
            if (isof.Files != null)
            {
                foreach (IsoFilesView ifile in isof.Files)
                {
                    if (ifile.Id == id)
                    {
                        ifile.Seleted = value;
                        break;
                    }
                    if (ifile.Files != null)
                    {
                        ifound = CheckedisoFile(ifile, id, value);
                        if (ifound != null) break;
                    }
                }
            }
            return ifound;
        }

        /// <summary>
        /// Returns the node whose Id equals id, or null. Callers use the result directly, so every
        /// tree item's Tag must be an Id that exists in _isoFiles.
        /// </summary>
        static IsoFilesView FindisoFile(IsoFilesView isof, string id)
        {
            IsoFilesView ifound = null;
            if (isof.Id == id)
            {
                return isof;
            }
            if (isof.Files != null)
            {
                foreach (IsoFilesView ifile in isof.Files)
                {
                    if (ifile.Id == id)
                    {
                        ifound = ifile;
                        break;
                    }
                    if (ifile.Files != null)
                    {
                        ifound = FindisoFile(ifile, id);
                        if (ifound != null) break;
                    }
                }
            }
            return ifound;
        }

        /// <summary>
        /// Rebuilds the file menu on every right-click: Copy always, Delete and Rename only for
        /// non-system files. Each menu item's Tag string becomes the command sent by FileMenuClick.
        /// </summary>
        void ShowFileMenu(FrameworkElement item)
        {
            var contextMenu = new ContextMenu();
            var mi = new MenuItem
            {
                Header = WindowsPhoneToolbox.Resources.CopyFile,
                Tag = "Copy",
                Icon = ExplorerIso.Resources["ImgCopy"]
            };
            mi.Click += FileMenuClick;
            contextMenu.Items.Add(mi);
            bool isSystem = FindisoFile(_isoFiles, item.Tag.ToString()).IsSystem;
            if (!isSystem)
            {
                mi = new MenuItem
                {
                    Header = WindowsPhoneToolbox.Resources.DeleteFile,
                    Tag = "Delete",
                    Icon = ExplorerIso.Resources["ImgDelete"]
                };
                mi.Click += FileMenuClick;
                contextMenu.Items.Add(mi);
                mi = new MenuItem
                {
                    Header = WindowsPhoneToolbox.Resources.RenameFile,
                    Tag = "Rename",
                    Icon = ExplorerIso.Resources["ImgRename"]
                };
                mi.Click += FileMenuClick;
                contextMenu.Items.Add(mi);
            }
            // Assigned to the item and opened at once, so the menu appears at the click without a
            // second right-click.
            item.ContextMenu = contextMenu;
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// The target node comes from TreeView.SelectedItem, not from the menu, which works because
        /// the right-click handlers select the item before the menu opens.
        /// </summary>
        void FileMenuClick(object sender, RoutedEventArgs e)
        {
            IsoFilesView isofile = FindisoFile(_isoFiles, ((FrameworkElement)TreeView.SelectedItem).Tag.ToString());
            string command = ((FrameworkElement)sender).Tag.ToString();
            var route = IsoExplorerEvent;
            if (route != null)
            {
                var args = new ExplorerPhoneEvent(isofile, command, _application)
                {
                    RoutedEvent = route
                };
                RaiseEvent(args);
            }
        }

        /// <summary>
        /// Same routing as FileMenuClick for commands from the folder menu; the command is the
        /// clicked menu item's Tag.
        /// </summary>
        void DirMenuClick(object sender, RoutedEventArgs e)
        {
            IsoFilesView isofile = FindisoFile(_isoFiles, ((FrameworkElement)TreeView.SelectedItem).Tag.ToString());
            string command = ((FrameworkElement)sender).Tag.ToString();
            var route = IsoExplorerEvent;
            if (route != null)
            {
                var args = new ExplorerPhoneEvent(isofile, command, _application)
                {
                    RoutedEvent = route
                };
                RaiseEvent(args);
            }
        }

        /// <summary>
        /// Counts non-system files. Folders and root nodes add only when recursive is true.
        /// Example: a folder holding x.txt, a system file and subfolder s with y.txt gives 2 when
        /// recursive and 1 when not.
        /// </summary>
        static int CountFiles(IsoFilesView item, bool recursive)
        {
            var count = 0;
            if (item.Files == null) return 0;
            foreach (IsoFilesView isof in item.Files)
            {
                if (isof.IsDiretory || isof.IsRoot)
                {
                    if (recursive) count = count + CountFiles(isof, true);
                }
                else
                {
                    if (!isof.IsSystem) count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Builds the folder menu from the selected node: the application root gets Launch and
        /// Uninstall; Copy needs at least one non-system file anywhere below; Delete needs a folder
        /// that is neither root nor system; Create folder and Add files always appear.
        /// </summary>
        void ShowDirMenu(FrameworkElement item)
        {
            IsoFilesView isofile = FindisoFile(_isoFiles, ((FrameworkElement)TreeView.SelectedItem).Tag.ToString());
            var contextMenu = new ContextMenu();
            if (isofile.IsRoot)
            {
                var mi = new MenuItem
                {
                    Header = WindowsPhoneToolbox.Resources.Launch1,
                    Tag = "Launch",
                    Icon = ExplorerIso.Resources["ImgRun"]
                };
                mi.Click += DirMenuClick;
                contextMenu.Items.Add(mi);

                mi = new MenuItem
                    {
                        Header = WindowsPhoneToolbox.Resources.Uninstall,
                        Tag = "Remove",
                        Icon = ExplorerIso.Resources["ImgDelete"]
                    };
                mi.Click += DirMenuClick;
                contextMenu.Items.Add(mi);
       
                contextMenu.Items.Add(new Separator());
            }
            // The recursive count decides whether a Copy that includes subfolders has anything to
            // copy.
            var count = CountFiles(isofile, true);
            if (count > 0)
            {
                var mi = new MenuItem
                {
                    Header = WindowsPhoneToolbox.Resources.CopyFolderAndFiles,
                    Tag = "Copy",
                    Icon = ExplorerIso.Resources["ImgCopy"]
                };
                mi.Click += DirMenuClick;
                contextMenu.Items.Add(mi);
            }
            if (!isofile.IsRoot && !isofile.IsSystem)
            {
                var mi = new MenuItem
                {
                    Header = WindowsPhoneToolbox.Resources.DeleteFolder,
                    Tag = "Delete",
                    Icon = ExplorerIso.Resources["ImgDelete"]
                };
                mi.Click += DirMenuClick;
                contextMenu.Items.Add(mi);
            }
            var mi1 = new MenuItem
                {
                    Header = WindowsPhoneToolbox.Resources.CreateFolder,
                    Tag = "CreateFolder",
                    Icon = ExplorerIso.Resources["ImgNewDir"]
                };
            mi1.Click += DirMenuClick;
            contextMenu.Items.Add(mi1);

      
                contextMenu.Items.Add(new Separator());
 
            mi1 = new MenuItem
                {
                    Header = WindowsPhoneToolbox.Resources.AddFiles,
                    Tag = "AddFiles",
                    Icon = ExplorerIso.Resources["ImgAdd"]
                };
            mi1.Click += DirMenuClick;
            contextMenu.Items.Add(mi1);
            // The non-recursive count decides DeleteAll, which removes only the files directly in
            // this folder, with a different caption for the root.
            var directCount = CountFiles(isofile, false);
            if (isofile.IsRoot && directCount > 0)
            {
                mi1 = new MenuItem
                {
                    Header = WindowsPhoneToolbox.Resources.DeleteFilesRoot,
                    Tag = "DeleteAll",
                    Icon = ExplorerIso.Resources["ImgDeleteFiles"]
                };
                mi1.Click += DirMenuClick;
                contextMenu.Items.Add(mi1);
            }
            else if (directCount > 0)
            {
                mi1 = new MenuItem
                {
                    Header = WindowsPhoneToolbox.Resources.DeleteFilesFolder,
                    Tag = "DeleteAll",
                    Icon = ExplorerIso.Resources["ImgDeleteFiles"]
                };
                mi1.Click += DirMenuClick;
                contextMenu.Items.Add(mi1);
            }

            item.ContextMenu = contextMenu;
            contextMenu.IsOpen = true;
        }

        void FileMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A wait cursor shows while the menu is built and is put back once the menu is open;
            // Handled stops the click from also reaching parent items.
            Cursor tmp = Cursor;
            Cursor = Cursors.Wait;
            TreeViewItem item = (TreeViewItem)sender;
            item.IsSelected = true;
            ShowFileMenu(item);
            e.Handled = true;
            Cursor = tmp;
        }

        void DirectoryMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Cursor tmp = Cursor;
            Cursor = Cursors.Wait;
            TreeViewItem item = (TreeViewItem)sender;
            item.IsSelected = true;
            ShowDirMenu(item);
            e.Handled = true;
            Cursor = tmp;
        }

        /// <summary>
        /// Picks an icon path: folders get the closed folder icon, files get one by the text after
        /// the last dot, compared in upper case. A name whose only dot is the first character, such
        /// as ".cfg", has no extension here. Unlisted extensions, for example "JPEG", fall to
        /// FileDefault.
        /// </summary>
        static string GetIcon(IsoFilesView item)
        {
            if (item.IsDiretory) return Constants.FolderClose;
            var dotIndex = item.Name.LastIndexOf(".", StringComparison.Ordinal);
            var ext = String.Empty;
            if (dotIndex > 0) ext = item.Name.Substring(dotIndex + 1);
            switch (ext.ToUpper())
            {
                case "SDF":
                    return Constants.ExtSdf;
                case "BMP":
                    return Constants.ExtBmp;
                case "DLL":
                    return Constants.ExtDll;
                case "DOC":
                case "DOCX":
                    return Constants.ExtDoc;
                case "EXE":
                    return Constants.ExtExe;
                case "GIF":
                    return Constants.ExtGif;
                case "HTML":
                case "HTM":
                    return Constants.ExtHtm;
                case "JPG":
                    return Constants.ExtJpg;
                case "PDF":
                    return Constants.ExtPdf;
                case "PNG":
                    return Constants.ExtPng;
                case "PPT":
                case "PPTX":
                    return Constants.ExtPpt;
                case "XLS":
                case "XLSX":
                    return Constants.ExtXls;
                case "XML":
                    return Constants.ExtXml;
                default:
                    return Constants.FileDefault;
            }
        }

        /// <summary>
        /// The checkbox value is saved on every click, with no separate save step.
        /// </summary>
        private void ChkAppRunClick(object sender, RoutedEventArgs e)
        {
            SaveSetting();
        }

        /// <summary>
        /// Overwrites the settings file with the checkbox value as an XML Boolean; a null IsChecked
        /// is saved as false.
        /// </summary>
        void SaveSetting()
        {
            string folder = FolderData();
            var file = Path.Combine(folder, Constants.SettingsFileName);
            using (FileStream stream = File.Open(file, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                var ser = new XmlSerializer(typeof(Boolean));
                ser.Serialize(stream, ChkAppRun.IsChecked != null && ChkAppRun.IsChecked.Value);
            }
        }
        /// <summary>
        /// A missing settings file leaves the checkbox unchecked.
        /// </summary>
        void ReadSetting()
        {
            string folder = FolderData();
            var file = Path.Combine(folder, Constants.SettingsFileName);
            bool found = false;
            if (File.Exists(file))
            {
                using (FileStream stream = File.Open(file, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
                {
                    var ser = new XmlSerializer(typeof(Boolean));
                    found = (Boolean)ser.Deserialize(stream);
                }
            }
            ChkAppRun.IsChecked = found;
        }

        /// <summary>
        /// Returns the settings folder under local application data, creating it when absent, so
        /// callers can open files in it at once.
        /// </summary>
        static string FolderData()
        {
            string folderpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Constants.SettingsFolder);
            if (!Directory.Exists(folderpath)) Directory.CreateDirectory(folderpath);
            return folderpath;
        }

        private void BntRefreshClick(object sender, RoutedEventArgs e)
        {
            var route = IsoExplorerEvent;
            if (route != null)
            {
                // A refresh carries a new empty node marked IsRoot instead of a node from
                // _isoFiles, together with the current application.
                var args = new ExplorerPhoneEvent(new IsoFilesView { IsRoot = true }, "Refresh", _application)
                {
                    RoutedEvent = route
                };
                RaiseEvent(args);
            }

        }


        /// <summary>
        /// Hovering bolds the action text, and ActselectMouseLeave restores it.
        /// </summary>
        private void ActselectMouseEnter(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).FontWeight = FontWeights.Bold;
        }

        void ActselectMouseLeave(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).FontWeight = FontWeights.Normal;
        }

        /// <summary>
        /// Sends the whole _isoFiles tree, so the Seleted flags set by the check handlers travel
        /// with the event.
        /// </summary>
        private void ActCopyselMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var route = IsoExplorerEvent;
            if (route != null)
            {
                var args = new ExplorerPhoneEvent(_isoFiles, "CopyFilesSeleted", _application)
                {
                    RoutedEvent = route
                };
                RaiseEvent(args);
            }
        }

        /// <summary>
        /// Sends the whole tree with its Seleted flags, as the copy action does, but with a delete
        /// command.
        /// </summary>
        private void ActDeleteselMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var route = IsoExplorerEvent;
            if (route != null)
            {
                var args = new ExplorerPhoneEvent(_isoFiles, "DeleteFilesSeleted", _application)
                {
                    RoutedEvent = route
                };
                RaiseEvent(args);
            }
        }
    }
}
