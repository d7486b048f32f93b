/*
 * Tests WPhoneDevice's device list, connecting and disconnecting, the installed, core and settings
 * application lists, and XapFile's reading of a package manifest. Each test gets its own emulator
 * and data folders from EmulatorTest. WPhoneDevice's state is static, so each test connects before
 * it reads what needs a device.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using WindowsPhoneToolbox;
using WindowsPhoneToolbox.Util;
using Xunit;

public class DeviceTests : EmulatorTest
{
    [Fact]
    public void ConnectsToTheDefaultEmulatorAndDisconnects()
    {
        var devices = WPhoneDevice.ListDevices();
        // The emulator is expected first in the list, and the default device is that same first
        // entry.
        Assert.Equal("Windows Phone Emulator", devices[0].Name);
        Assert.Equal(WPhoneDevice.DefaultDevice(), devices[0]);

        Assert.True(WPhoneDevice.Connect(devices[0]));
        Assert.True(WPhoneDevice.ValidateConnected());
        // SystemInfo is read only after Connect succeeds.
        Assert.True(WPhoneDevice.SystemInfo.NumberOfProcessors > 0);

        WPhoneDevice.Disconnect();
        Assert.False(WPhoneDevice.ValidateConnected());
    }

    [Fact]
    public void AFailedConnectToThePhoneGivesItsErrorText()
    {
        // Single throws unless exactly one listed device has this name.
        var phone = WPhoneDevice.ListDevices().Single(d => d.Name == "Windows Phone Device");

        Assert.False(WPhoneDevice.Connect(phone));
        // On failure, Error holds the CnnErr resource text followed by more detail.
        Assert.StartsWith(Resources.CnnErr, WPhoneDevice.Error);
        Assert.True(WPhoneDevice.Error.Length > Resources.CnnErr.Length);
        // A failed connect leaves no current device and no connection.
        Assert.Null(WPhoneDevice.CurrentDevice);
        Assert.False(WPhoneDevice.IsConnected);
    }

    [Fact]
    public void ListsInstalledAppsFallingBackToSavedDataWhenTheTitleCantBeRead()
    {
        // Install deploys through CurrentDevice, so the emulator must be connected first.
        ConnectEmulator();
        var titled = Install("Notes");
        // A null title leaves Title out of the manifest. Only the saved record below gives this
        // package a name and an alias.
        var saved = Install(null);
        var unknown = Install(null);
        WpIsolateSaveData.Current.AddData(new WpDeployApplication { Guid = saved.ToString(), Title = "Saved", RenameTitle = "Alias" });

        var apps = WPhoneDevice.ListApplicationsInstalled();

        // The emulator folder is new for each test, so only the three packages installed here are
        // listed.
        Assert.Equal(3, apps.Count);
        Assert.All(apps, a => Assert.False(a.IsCoreApp));
        Assert.Equal("Notes", apps.Single(a => a.ProductId == titled.ToString()).ProductName);
        var savedApp = apps.Single(a => a.ProductId == saved.ToString());
        Assert.Equal("Saved", savedApp.ProductName);
        Assert.Equal("Alias", savedApp.AliasName);
        // With no readable title and no saved record, ProductName falls back to the product GUID's
        // text.
        Assert.Equal(unknown.ToString(), apps.Single(a => a.ProductId == unknown.ToString()).ProductName);
    }

    [Fact]
    public void CoreAndSettingsListsHoldEveryBuiltInEntry()
    {
        var core = WPhoneDevice.ListApplicationsCore();
        var settings = WPhoneDevice.ListSettingsCore();

        // Names come out in the enums' declaration order, one entry per member.
        Assert.Equal(Enum.GetNames(typeof(CoreNameAplications)), core.Select(a => a.ProductName));
        Assert.Equal(Enum.GetNames(typeof(CoreNameSettings)), settings.Select(a => a.ProductName));
        Assert.All(core.Concat(settings), a => Assert.True(a.IsCoreApp));
        // Equal counts mean no two entries share a ProductId.
        Assert.Equal(core.Count, core.Select(a => a.ProductId).Distinct().Count());
        Assert.Equal(settings.Count, settings.Select(a => a.ProductId).Distinct().Count());
    }

    [Fact]
    public void ReadsAPackageManifestAndSavesItsRecord()
    {
        var id = Guid.NewGuid();

        var xap = new XapFile(MakeXap(id, "Notes"));

        Assert.Equal(id, new Guid(xap.Guid));
        // MakeXap writes ProductID in braces; XapFile keeps the GUID without them.
        Assert.DoesNotContain("{", xap.Guid);
        Assert.Equal("Notes", xap.Title);
        Assert.Equal("Ann", xap.Author);
        Assert.Equal("apps.normal", xap.Genre);
        Assert.Equal("1.2.0.0", xap.Version);
        Assert.Equal("ApplicationIcon.png", xap.Icon);
        // Reading the package also adds a record to the saved data, with an empty RenameTitle.
        // That record is written to WindowsPhoneCommands.xml.
        var record = WpIsolateSaveData.Current.WpApplication.Single(a => a.Guid == xap.Guid);
        Assert.Equal("Notes", record.Title);
        Assert.Equal(string.Empty, record.RenameTitle);
        Assert.Contains(xap.Guid, File.ReadAllText(Path.Combine(WpIsolateSaveData.FolderData(), "WindowsPhoneCommands.xml")));
    }

    [Fact]
    public void RefusesAMissingPackageAndOneWithoutManifest()
    {
        Assert.Throws<FileNotFoundException>(() => new XapFile(Path.Combine(Folder, "none.xap")));

        var noManifest = Path.Combine(Folder, "empty.xap");
        // The archive holds only an AppManifest.xaml entry, with no WMAppManifest.xml. ThrowsAny
        // accepts whatever exception type that produces.
        using (var zip = ZipFile.Open(noManifest, ZipArchiveMode.Create))
        {
            zip.CreateEntry("AppManifest.xaml");
        }
        Assert.ThrowsAny<Exception>(() => new XapFile(noManifest));
    }
}
