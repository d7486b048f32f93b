namespace WindowsPhoneToolbox.Controls
{
    using System.Windows;

    /// <summary>
    /// The tree view check click event.
    /// </summary>
    public class TreeViewCheckClickEvent : RoutedEventArgs
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewCheckClickEvent"/> class.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        public TreeViewCheckClickEvent(TreeViewWithIcons item)
        {
            // Carries the tree item whose check box was clicked. RoutedEvent is not set here, so
            // the code that raises it must assign RoutedEvent before calling RaiseEvent.
            this.TreeItem = item;
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the tree item.
        /// </summary>
        public TreeViewWithIcons TreeItem { get; set; }

        #endregion
        #endregion
    }
}
