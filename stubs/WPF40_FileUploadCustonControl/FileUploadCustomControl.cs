// Stand-in for FileUploadCustomControl of the WPF40_FileUploadCustonControl assembly, which can't be
// had here: a read-only text box with the chosen file name and a browse button that opens
// Microsoft.Win32.OpenFileDialog with FileFilter. FileNameChanged is raised whenever the name changes.
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace WPF40_FileUploadCustonControl
{
    public class FileUploadCustomControl : UserControl
    {
        public static readonly RoutedEvent FileNameChangedEvent = EventManager.RegisterRoutedEvent(
            "FileNameChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FileUploadCustomControl));

        private readonly TextBox _fileName = new TextBox { IsReadOnly = true };

        public FileUploadCustomControl()
        {
            var browse = new Button { Content = "...", Padding = new Thickness(6, 0, 6, 0) };
            browse.Click += BrowseClick;
            DockPanel.SetDock(browse, Dock.Right);
            var panel = new DockPanel();
            panel.Children.Add(browse);
            panel.Children.Add(_fileName);
            Content = panel;
            _fileName.TextChanged += (sender, e) => RaiseEvent(new RoutedEventArgs(FileNameChangedEvent, this));
        }

        public event RoutedEventHandler FileNameChanged
        {
            add { AddHandler(FileNameChangedEvent, value); }
            remove { RemoveHandler(FileNameChangedEvent, value); }
        }

        public string FileName
        {
            get { return _fileName.Text; }
            set { _fileName.Text = value ?? string.Empty; }
        }

        public string FileFilter { get; set; }

        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = FileFilter ?? string.Empty };
            if (dialog.ShowDialog() == true)
            {
                FileName = dialog.FileName;
            }
        }
    }
}
