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
        public static readonly Guid GuidWindowsPhoneToolboxCmdSet = new Guid(GuidWindowsPhoneToolboxCmdSetString);
    };
}
