/*
 * Holds the toolbox command's identifier as one unsigned constant.
 */
namespace WindowsPhoneToolbox
{
    /// <summary>
    /// PkgCmdIDList
    /// </summary>
    static class PkgCmdIdList
    {
        public const uint CmdidWindowPhoneToolbox = 0x101;
    }
}
