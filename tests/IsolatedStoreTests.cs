/*
 * Tests the isolated-storage operations of WPhoneDevice on one installed application, checking
 * each result against the emulator's folders on disk. String results are empty on success and a
 * Resources message on refusal. Copy and delete-selected results are error lists that tests expect
 * to be empty.
 */
using System;
using System.IO;
using System.Linq;
using WindowsPhoneToolbox;
using WindowsPhoneToolbox.Util;
using Xunit;

/// <summary>
/// The isolated-storage explorer's work, called as the tool window's handlers call it, on an
/// installed application whose store holds Shared\{Transfers,ShellContent,Media}, Folder\{old,
/// two.txt} and a.txt.
/// </summary>
public class IsolatedStoreTests : EmulatorTest
{
    private readonly string _app;
    private readonly string _store;
    private readonly string _desktop;

    public IsolatedStoreTests()
    {
        // Installing uses the connected device, so the connection must come first.
        ConnectEmulator();
        _app = Install("Notes").ToString();
        // An installed application's store is this folder under the emulator folder: Applications,
        // then the product GUID, then IsolatedStore.
        _store = Path.Combine(Folder, "emulator", "Applications", _app, "IsolatedStore");
        foreach (var system in new[] { "Transfers", "ShellContent", "Media" })
        {
            Directory.CreateDirectory(Path.Combine(_store, "Shared", system));
        }
        Directory.CreateDirectory(Path.Combine(_store, "Folder"));
        File.WriteAllText(Path.Combine(_store, "Folder", "old"), "old");
        File.WriteAllText(Path.Combine(_store, "Folder", "two.txt"), "two");
        File.WriteAllText(Path.Combine(_store, "a.txt"), "a");
        // The desktop folder is not created here, so the copy methods have to create it.
        _desktop = Path.Combine(Folder, "desktop");
    }

    private IsoFilesView Root
    {
        // Each read builds a new tree from disk, so views fetched earlier do not show later
        // changes.
        get { return WPhoneDevice.GetIsoFiles(_app); }
    }

    [Fact]
    public void ReadsTheStoreTreeWithItsSystemFolders()
    {
        var root = Root;

        Assert.True(root.IsRoot);
        // The root view is named after the application's title, not its GUID.
        Assert.Equal("Notes", root.Name);
        var shared = Child(root, "Shared");
        Assert.True(shared.IsDiretory && shared.IsSystem);
        Assert.Equal(new[] { "Media", "ShellContent", "Transfers" }, shared.Files.Select(f => f.Name).OrderBy(n => n));
        // The folders under Shared are marked system and have no Files list, even though they
        // exist on disk.
        Assert.All(shared.Files, f => Assert.True(f.IsSystem && f.Files == null));
        var folder = Child(root, "Folder");
        Assert.False(folder.IsSystem);
        Assert.Equal(new[] { "old", "two.txt" }, folder.Files.Select(f => f.Name).OrderBy(n => n));
        var file = Child(root, "a.txt");
        Assert.True(file.IsFile);
        // Length is the size in bytes: "a" is one byte.
        Assert.Equal(1, file.Length);
    }

    [Fact]
    public void AddsFilesAndFoldersAndRefusesExistingOnes()
    {
        var local = Path.Combine(Folder, "b.txt");
        File.WriteAllText(local, "b");
        var root = Root;

        Assert.Equal(string.Empty, WPhoneDevice.CopySendFile(_app, root, local, true));
        // Sending the same file again with the last argument false is refused, because it is
        // already in the store.
        Assert.Equal(Resources.FileExist, WPhoneDevice.CopySendFile(_app, root, local, false));
        Assert.Equal(string.Empty, WPhoneDevice.CopySendFile(_app, Child(root, "Folder"), local, true));
        Assert.Equal(string.Empty, WPhoneDevice.CreateIsoDir(_app, root, "NF"));
        // A second folder with the same name is refused with FolderExist.
        Assert.Equal(Resources.FolderExist, WPhoneDevice.CreateIsoDir(_app, root, "NF"));
        Assert.Equal(string.Empty, WPhoneDevice.CreateIsoDir(_app, Child(root, "Folder"), "Sub"));

        Assert.Equal("b", File.ReadAllText(Path.Combine(_store, "b.txt")));
        Assert.Equal("b", File.ReadAllText(Path.Combine(_store, "Folder", "b.txt")));
        Assert.True(Directory.Exists(Path.Combine(_store, "NF")));
        Assert.True(Directory.Exists(Path.Combine(_store, "Folder", "Sub")));
    }

    [Fact]
    public void RenamesAFileInsideAFolder()
    {
        WPhoneDevice.RenameFile(_app, Child(Child(Root, "Folder"), "old"), "new");

        Assert.Equal(new[] { "new", "two.txt" }, Child(Root, "Folder").Files.Select(f => f.Name).OrderBy(n => n));
        Assert.Equal("old", File.ReadAllText(Path.Combine(_store, "Folder", "new")));
    }

    [Fact]
    public void CopiesFilesOfAFolderIntoTheirFolderOnTheDesktop()
    {
        var folder = Child(Root, "Folder");

        // A file copied out goes into a desktop subfolder named after its parent folder, which is
        // created as needed.
        WPhoneDevice.CopyReceiveFile(_app, Child(folder, "old"), _desktop);
        WPhoneDevice.CopyReceiveFile(_app, Child(folder, "two.txt"), _desktop);

        Assert.Equal("old", File.ReadAllText(Path.Combine(_desktop, "Folder", "old")));
        Assert.Equal("two", File.ReadAllText(Path.Combine(_desktop, "Folder", "two.txt")));
    }

    [Fact]
    public void CopiesAFolderTheWholeStoreAndTheSelectedItems()
    {
        var root = Root;
        int folders = 0, files = 0;
        // Folders and files are counted through the ref arguments.
        Assert.Empty(WPhoneDevice.CopyIsoDir(_app, Child(root, "Folder"), _desktop, false, ref folders, ref files));
        Assert.Equal(2, files);
        Assert.True(File.Exists(Path.Combine(_desktop, "Folder", "two.txt")));

        // The counters add to what they already hold, so they are reset before each copy.
        folders = files = 0;
        var all = Path.Combine(Folder, "all");
        Assert.Empty(WPhoneDevice.CopyIsoDir(_app, root, all, false, ref folders, ref files));
        // Root itself is not counted. The five folders are Shared, its three system folders and
        // Folder. The three files are a.txt, old and two.txt.
        Assert.Equal(5, folders);
        Assert.Equal(3, files);
        Assert.True(Directory.Exists(Path.Combine(all, "Shared", "Media")));

        folders = files = 0;
        var selected = Path.Combine(Folder, "selected");
        Directory.CreateDirectory(selected);
        // Seleted is set on the same tree that is passed below. A fresh Root would lose it.
        Child(root, "Folder").Seleted = true;
        Child(Child(root, "Folder"), "old").Seleted = true;
        // With the selection argument true, only marked items are copied. Folder is marked but
        // two.txt is not, so one file is copied.
        Assert.Empty(WPhoneDevice.CopyIsoDir(_app, root, selected, true, ref folders, ref files));
        Assert.Equal(1, files);
        Assert.True(File.Exists(Path.Combine(selected, "Folder", "old")));
        Assert.False(File.Exists(Path.Combine(selected, "Folder", "two.txt")));
        Assert.False(File.Exists(Path.Combine(selected, "a.txt")));
    }

    [Fact]
    public void DeletesAFileAFolderAndTheSelectedItems()
    {
        var root = Root;
        // A file's own view is deleted with an empty name. With a folder view, the name picks the
        // file inside it. Asking for a.txt again gives FileNotExist.
        Assert.Equal(string.Empty, WPhoneDevice.DeleteFile(_app, Child(root, "a.txt"), string.Empty));
        Assert.Equal(Resources.FileNotExist, WPhoneDevice.DeleteFile(_app, root, "a.txt"));
        Assert.False(File.Exists(Path.Combine(_store, "a.txt")));

        var folder = Child(root, "Folder");
        folder.Seleted = true;
        Child(folder, "old").Seleted = true;
        var deleted = 0;
        Assert.Empty(WPhoneDevice.deleteSelectedIsoDir(_app, root.Files, ref deleted));
        // The marked folder is not removed: only its marked child old is deleted, so the count is
        // 1.
        Assert.Equal(1, deleted);
        Assert.Equal(new[] { "two.txt" }, Child(Root, "Folder").Files.Select(f => f.Name));

        Assert.Equal(string.Empty, WPhoneDevice.DeleteFile(_app, folder, "two.txt"));
        // The folder is emptied first, then removed. Only Shared is left at the root.
        WPhoneDevice.DeleteIsoDir(_app, folder);
        Assert.False(Directory.Exists(Path.Combine(_store, "Folder")));
        Assert.Equal(new[] { "Shared" }, Root.Files.Select(f => f.Name));
    }
}
