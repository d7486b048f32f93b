/*
 * Holds the name, identifiers, core-app flag and alias of one application as plain settable
 * properties, with no behavior.
 */
using Microsoft.Win32;

namespace WindowsPhoneToolbox.Util
{
    /// <summary>
    /// App Model
    /// </summary>
    public class AppPhoneRemoteApplication
    {
        public string ProductName { get; set; }
        public string ProductId { get; set; }
        public bool IsCoreApp { get; set; }
        public string AliasName { get; set; }

        public AppPhoneRemoteApplication() { }
    }
}
