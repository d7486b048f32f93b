namespace WindowsPhoneToolbox
{
    using System;

    /// <summary>
    /// Identity strings for the package, the command set and tool window persistence. The command
    /// set Guid is parsed from its string.
    /// </summary>
    static class GuidList
    {
        public const string GuidWindowsPhoneToolboxPkgString = "a3cf75eb-8637-474f-8157-810cbb7dcabe";
        public const string GuidWindowsPhoneToolboxCmdSetString = "2b8275e5-7017-49b4-9e39-ac291e8a112a";
        public const string GuidToolWindowPersistanceString = "5438a6b4-4fab-4a32-8e22-7cf82f65e556";
        /// <summary>
        /// Project type Guids of Windows Phone applications as the project templates write them in
        /// the aggregate project type Guid list: Silverlight applications, and the XNA games that
        /// are not Silverlight.
        /// </summary>
        public const string guidWindowsPhoneDesign = "{C089C8C0-30E0-4E22-80C0-CE093F111A43}";
        public const string guidWindowsPhoneDesignNonSilverlightStr = "{6D335F3A-9D43-41b4-9D22-F6F17C4BE596}";
        public static readonly Guid GuidWindowsPhoneToolboxCmdSet = new Guid(GuidWindowsPhoneToolboxCmdSetString);
    };
}
