// Stand-in for Microsoft.SmartDevice.Connectivity, the API that reaches a Windows Phone 7 phone or its
// emulator. The phone and the emulator are devices and are not rebuilt: the emulator of this stand-in
// keeps its state in a folder on this machine, and a phone is never attached here.
//
// The folder is WP_EMULATOR_DIR when that environment variable is set, else
// WindowsPhoneEmulator under the local application data folder. It holds:
//   Applications/<product id>/Application.xap   the installed package
//   Applications/<product id>/IsolatedStore/    the application's isolated store
//   Running/<product id>                        present while the application runs
using System;
using System.IO;

namespace Microsoft.SmartDevice.Connectivity
{
    internal static class Emulator
    {
        public const string FolderVariable = "WP_EMULATOR_DIR";

        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(FolderVariable);
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WindowsPhoneEmulator");
                }
                return folder;
            }
        }

        public static string ApplicationFolder(Guid productId)
        {
            return Path.Combine(Folder, "Applications", productId.ToString());
        }

        public static string Package(Guid productId)
        {
            return Path.Combine(ApplicationFolder(productId), "Application.xap");
        }

        public static string IsolatedStore(Guid productId)
        {
            return Path.Combine(ApplicationFolder(productId), "IsolatedStore");
        }

        public static string RunningMark(Guid productId)
        {
            return Path.Combine(Folder, "Running", productId.ToString());
        }
    }
}
