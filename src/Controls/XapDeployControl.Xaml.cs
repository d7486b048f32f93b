/*
 * Lets the user pick a .xap file, reads its metadata, and offers a new or an update deployment to
 * the current phone device. Choosing a file runs FileUploFileNameChanged, which checks the file
 * and the device connection, parses the package into _xap, fills the metadata fields and enables
 * the deploy buttons; any failure goes back to the empty state through Clearxap. The deploy
 * buttons raise the bubbling UploadCommand event with an UploadPhoneEvent and leave the actual
 * deployment to listeners.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using WindowsPhoneToolbox.Util;

namespace WindowsPhoneToolbox.Controls
{
    /// <summary>
    /// Logica para el despliegue de xap
    /// </summary>
    public partial class XapDeployControl
    {

        public static readonly RoutedEvent UploadEvent = EventManager.RegisterRoutedEvent(
           "UploadCommand",
           RoutingStrategy.Bubble,
           typeof(RoutedEventHandler),
           typeof(XapDeployControl));

        public event RoutedEventHandler UploadCommand
        {
            add { AddHandler(UploadEvent, value); }
            remove { RemoveHandler(UploadEvent, value); }
        }

        private XapFile _xap;

        private static bool IsInDesignModeStatic
        {
            get
            {
                var dpd = DependencyPropertyDescriptor.FromProperty(
                    DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement));
                return (bool)dpd.Metadata.DefaultValue;
            }
        }


        public XapDeployControl()
        {
            InitializeComponent();
            // Resets the UI before FileNameChanged is subscribed, so clearing the file name here
            // cannot run the file handler.
            Clearxap();
            // A designer skips the file filter and the handler.
            if (!IsInDesignModeStatic)
            {
                fileUpload.FileFilter = WindowsPhoneToolbox.Resources.FilterXap;
                fileUpload.FileNameChanged += FileUploFileNameChanged;
            }
            _xap = null;

        }

        /// <summary>
        /// Returns the control to its empty state: no file or message, deploy buttons disabled,
        /// metadata cleared, expander closed and disabled, and _xap null. Because the deploy
        /// buttons stay disabled while _xap is null, their handlers never meet a null _xap through
        /// the UI.
        /// </summary>
        public void Clearxap()
        {
            fileUpload.FileName = string.Empty;
            MessageDeploy.Text = string.Empty;
            BntNewDeploy.IsEnabled = false;
            BntUpdDeploy.IsEnabled = false;
            BntCache.IsEnabled = true;
            fileUpload.IsEnabled = true;

            ProductIdxap.Text = string.Empty;
            Titlexap.Text = string.Empty;
            Versionxap.Text = string.Empty;
            Authorxap.Text = string.Empty;
            Genrexap.Text = string.Empty;
            expanappdata.IsExpanded = false;
            expanappdata.IsEnabled = false;
            Chklaunch.IsEnabled = true;
            _xap = null;
        }




        private void FileUploFileNameChanged(object sender, RoutedEventArgs e)
        {

            // Disables both deploy buttons first so a previous file's state never carries over to
            // an invalid choice; a blank name returns here and leaves the old metadata fields as
            // they were.
            MessageDeploy.Text = string.Empty;
            BntNewDeploy.IsEnabled = false;
            BntUpdDeploy.IsEnabled = false;
            if (string.IsNullOrEmpty(fileUpload.FileName.Trim()))
                return;
            if (System.IO.File.Exists(fileUpload.FileName.Trim()) == false)
            {
                MessageBox.Show(WindowsPhoneToolbox.Resources.FileNFound, WindowsPhoneToolbox.Resources.TitleWindows);
                Clearxap();
                return;
            }
            // A missing or disconnected device resets the control before the warning, since
            // deploying needs a live connection.
            if (WPhoneDevice.CurrentDevice == null || (WPhoneDevice.CurrentDevice != null && WPhoneDevice.CurrentDevice.IsConnected() == false))
            {
                Clearxap();
                MessageBox.Show(WindowsPhoneToolbox.Resources.ConnectionLost, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Parsing the package or converting its Guid string can throw; either failure resets
            // the control and shows the exception message.
            try
            {

                _xap = new XapFile(fileUpload.FileName.Trim());
                // Update is offered only when the phone already has this product id installed,
                // while new deployment is offered whenever the package parses; a package whose id
                // is not on the device enables only the new-deployment button.
                if (WPhoneDevice.CurrentDevice.IsApplicationInstalled(new Guid(_xap.Guid)))
                    BntUpdDeploy.IsEnabled = true;
                BntNewDeploy.IsEnabled = true;
                expanappdata.IsEnabled = true;
                ProductIdxap.Text = _xap.Guid;
                Titlexap.Text = _xap.Title;
                Versionxap.Text = _xap.Version;
                Authorxap.Text = _xap.Author;
                Genrexap.Text = _xap.Genre;
                expanappdata.IsExpanded = true;


            }
            catch (Exception ex)
            {
                Clearxap();
                MessageBox.Show(WindowsPhoneToolbox.Resources.Error + ex.Message, WindowsPhoneToolbox.Resources.TitleWindows, MessageBoxButton.OK, MessageBoxImage.Hand);

            }





        }

        /// <summary>
        /// Raises UploadPhoneEvent with true as the first argument for a new deployment; the launch
        /// flag is true only when Chklaunch is checked, so an unchecked or indeterminate box gives
        /// false.
        /// </summary>
        private void BntNewDeployClick(object sender, RoutedEventArgs e)
        {
            var handler = UploadEvent;
            if (handler != null)
            {
                var eventArgs = new UploadPhoneEvent(true, (Chklaunch.IsChecked.HasValue && Chklaunch.IsChecked.Value), fileUpload.FileName.Trim(), _xap.Guid, _xap.Title, _xap.Author, _xap.Genre, _xap.Version, _xap.Icon) { RoutedEvent = handler };
                RaiseEvent(eventArgs);
            }
        }

        /// <summary>
        /// Opens Windows Explorer on the folder returned by WpIsolateSaveData.FolderData.
        /// </summary>
        private void BntCacheClick(object sender, RoutedEventArgs e)
        {
            var path = WpIsolateSaveData.FolderData();
            Process.Start("explorer.exe", path);
        }

        /// <summary>
        /// Works like BntNewDeployClick except that the first argument is false, which marks an
        /// update of the installed application.
        /// </summary>
        private void BntUpdDeployClick(object sender, RoutedEventArgs e)
        {
            var handler = UploadEvent;
            if (handler != null)
            {

                var eventArgs = new UploadPhoneEvent(false, (Chklaunch.IsChecked.HasValue && Chklaunch.IsChecked.Value), fileUpload.FileName.Trim(), _xap.Guid, _xap.Title, _xap.Author, _xap.Genre, _xap.Version, _xap.Icon) { RoutedEvent = handler };
                RaiseEvent(eventArgs);
            }
        }
    }
}
