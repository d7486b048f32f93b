namespace WindowsPhoneToolbox.Controls
{
    using System.Windows;

    /// <summary>
    /// The app phone event.
    /// </summary>
    public class AppPhoneEvent : RoutedEventArgs
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AppPhoneEvent" /> class.
        /// </summary>
        /// <param name="action">
        /// The action.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="guid">
        /// The guid.
        /// </param>
        /// <param name="alias">
        /// The alias.
        /// </param>
        public AppPhoneEvent(AppPhoneAction action, string name, string guid, string alias)
        {
            // Carries an app's action, name, guid and alias to routed handlers. RoutedEvent is not
            // set here and must be assigned before raising.
            this.Action = action;
            this.Name = name;
            this.Guid = guid;
            this.Alias = alias;
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        public AppPhoneAction Action { get; set; }


        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the guid.
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// Gets or sets the alias.
        /// </summary>
        public string Alias { get; set; }

        #endregion
        #endregion
    }
}
