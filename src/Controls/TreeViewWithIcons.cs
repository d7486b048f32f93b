/*
 * Extends TreeViewItem with a header built in code: a horizontal panel holding a three-state check
 * box, an icon image and a text block, in that order. Its properties read and write those inner
 * elements directly instead of keeping separate state. Clicking the check box focuses the item and
 * raises the bubbling ChangeCheckItem event with a TreeViewCheckClickEvent naming this item, so an
 * ancestor can react to the change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WindowsPhoneToolbox.Controls
{
    public class TreeViewWithIcons : TreeViewItem
    {
        ImageSource _iconSource;
        readonly TextBlock _textBlock;
        readonly Image _icon;
        readonly CheckBox _checkBox;

        public static readonly RoutedEvent ActionEvent = EventManager.RegisterRoutedEvent(
           "ChangeCheckItem",
           RoutingStrategy.Bubble,
           typeof(RoutedEventHandler),
           typeof(TreeViewWithIcons));

        public event RoutedEventHandler ChangeCheckItem
        {
            add { AddHandler(ActionEvent, value); }
            remove { RemoveHandler(ActionEvent, value); }
        }

        public TreeViewWithIcons()
        {
            var panel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 5)
            };
            Header = panel;

            //create _checkbox
            _checkBox = new CheckBox()
            {
                Focusable = false,
                IsThreeState = true,
                IsChecked = false,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 4, 0)
            };
            // Click fires only on user interaction and not when Checked is set in code, so setting
            // Checked in code raises no ChangeCheckItem.
            _checkBox.Click += new RoutedEventHandler(CheckBoxClick);
            panel.Children.Add(_checkBox);

            //create _icon
            _icon = new Image()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 4, 0),
                Source = _iconSource
            };
            panel.Children.Add(_icon);

            //create _textblock 
            _textBlock = new TextBlock()
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            panel.Children.Add(_textBlock);
        }

        /// <summary>
        /// The check box is not focusable, so this moves focus to the item first, making it the
        /// selected node before listeners handle the event that names it.
        /// </summary>
        void CheckBoxClick(object sender, RoutedEventArgs e)
        {
            Focus();//coloco el foco en el item.
            var handler = ActionEvent;
            if (handler != null)
            {
                var eventArgs = new TreeViewCheckClickEvent(this) { RoutedEvent = handler };
                RaiseEvent(eventArgs);
            }
        }

        /// <summary>
        /// The image starts with no source because _iconSource is still null in the constructor;
        /// setting this keeps the field and the image in step.
        /// </summary>
        public ImageSource Icon
        {
            get { return _iconSource; }
            set
            {
                _iconSource = value;
                _icon.Source = _iconSource;
            }
        }
        /// <summary>
        /// Both sizes default to NaN, which lets the image size itself from its source.
        /// </summary>
        public double IconHeight
        {
            get { return _icon.Height; }
            set { _icon.Height = value; }
        }
        public double IconWidth
        {
            get { return _icon.Width; }
            set { _icon.Width = value; }
        }
        /// <summary>
        /// Null is the indeterminate state that the three-state check box allows.
        /// </summary>
        public bool? Checked
        {
            get { return _checkBox.IsChecked; }
            set { _checkBox.IsChecked = value; }
        }

        public string HeaderText
        {
            get { return _textBlock.Text; }
            set { _textBlock.Text = value; }
        }


    }
}
