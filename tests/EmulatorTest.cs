using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using WindowsPhoneToolbox.Util;
using Xunit;

// WPhoneDevice and the saved application data are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Gives each test its own emulator folder (WP_EMULATOR_DIR) and local data folder, and builds the
/// packages the tests deploy.
/// </summary>
public abstract class EmulatorTest : IDisposable
{
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "wptoolbox-" + Guid.NewGuid().ToString("N"));

    protected EmulatorTest()
    {
        Directory.CreateDirectory(Folder);
        Environment.SetEnvironmentVariable("WP_EMULATOR_DIR", Path.Combine(Folder, "emulator"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));
    }

    /// <summary>
    /// Connects the default device, the first of the list, as the connect panel does.
    /// </summary>
    protected static void ConnectEmulator()
    {
        Assert.True(WPhoneDevice.Connect(WPhoneDevice.ListDevices()[0]));
    }

    /// <summary>
    /// A .xap holding a WMAppManifest.xml; a null title leaves the Title attribute out.
    /// </summary>
    protected string MakeXap(Guid productId, string title)
    {
        var path = Path.Combine(Folder, productId + ".xap");
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("Properties/WMAppManifest.xml").Open()))
        {
            writer.Write("<Deployment xmlns=\"http://schemas.microsoft.com/windowsphone/2009/deployment\">"
                         + "<App xmlns=\"\" ProductID=\"{" + productId + "}\""
                         + (title == null ? string.Empty : " Title=\"" + title + "\"")
                         + " Author=\"Ann\" Genre=\"apps.normal\" Version=\"1.2.0.0\">"
                         + "<IconPath IsRelative=\"true\">ApplicationIcon.png</IconPath></App></Deployment>");
        }
        return path;
    }

    /// <summary>
    /// Deploys a new package to the connected emulator, as the deploy panel's new deploy does.
    /// </summary>
    protected Guid Install(string title)
    {
        var id = Guid.NewGuid();
        WPhoneDevice.CurrentDevice.InstallApplication(id, Guid.Empty, "apps.normal", "ApplicationIcon.png", MakeXap(id, title));
        return id;
    }

    protected static IsoFilesView Child(IsoFilesView folder, string name)
    {
        return folder.Files.Single(f => f.Name == name);
    }

    public void Dispose()
    {
        WPhoneDevice.Disconnect();
        Directory.Delete(Folder, true);
    }
}
