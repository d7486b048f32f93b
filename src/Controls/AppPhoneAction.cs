namespace WindowsPhoneToolbox.Controls
{
    /// <summary>
    /// Estados para los componentes de la aplicación
    /// </summary>
    public enum AppPhoneAction
    {
        /// <summary>
        /// None is the default value of the enum, so it is the action an unset field holds.
        /// </summary>
        None,
        Launch,
        Explorer,
        Uninstall,
        RenameCache
    }
}
