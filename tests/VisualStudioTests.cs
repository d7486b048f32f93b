/*
 * Tests Common's Visual Studio helpers against Moq mocks of the EnvDTE and command bar interfaces.
 * The mocks build a fixed project tree in memory and a tool bar holding combo boxes.
 */
using System.Collections.Generic;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Moq;
using WindowsPhoneToolbox.Util;
using Xunit;

/// <summary>
/// Common's reading of Visual Studio: the device box of the tool bars, and a project
/// C:\Src\Notes\Notes.csproj holding App.xaml, Images\Tile.PNG, Properties\WMAppManifest.xml and
/// an empty virtual folder.
/// </summary>
public class VisualStudioTests
{
    private const string FileKind = EnvDTE.Constants.vsProjectItemKindPhysicalFile;
    private const string FolderKind = EnvDTE.Constants.vsProjectItemKindPhysicalFolder;

    private static ProjectItems Items(params ProjectItem[] items)
    {
        var list = new Mock<ProjectItems>();
        // The lambda returns a new enumerator on every call, so a collection can be walked more
        // than once.
        list.Setup(l => l.GetEnumerator()).Returns(() => items.GetEnumerator());
        return list.Object;
    }

    private static ProjectItem Item(string kind, string name, string path, ProjectItems children)
    {
        var item = new Mock<ProjectItem>();
        item.Setup(i => i.Kind).Returns(kind);
        item.Setup(i => i.Name).Returns(name);
        // Only index 1 of get_FileNames is set up. Items without a path are given null.
        item.Setup(i => i.get_FileNames(1)).Returns(path);
        item.Setup(i => i.ProjectItems).Returns(children);
        return item.Object;
    }

    private static Project Project(ProjectItems items)
    {
        var project = new Mock<Project>();
        project.Setup(p => p.FullName).Returns(@"C:\Src\Notes\Notes.csproj");
        project.Setup(p => p.ProjectItems).Returns(items);
        return project.Object;
    }

    private static readonly ProjectItem Manifest = Item(FileKind, "WMAppManifest.xml", @"C:\Src\Notes\Properties\WMAppManifest.xml", Items());
    private static readonly ProjectItem Properties = Item(FolderKind, "Properties", @"C:\Src\Notes\Properties\", Items(Manifest));
    private static readonly ProjectItem Images = Item(FolderKind, "Images", @"C:\Src\Notes\Images\", Items(Item(FileKind, "Tile.PNG", @"C:\Src\Notes\Images\Tile.PNG", Items())));
    /// <summary>
    /// A folder with no path and no children, to check that the manifest search copes with nulls.
    /// </summary>
    private static readonly ProjectItem Virtual = Item(FolderKind, "Virtual", null, null);

    private static Project Notes()
    {
        return Project(Items(Item(FileKind, "App.xaml", @"C:\Src\Notes\App.xaml", Items()), Images, Properties, Virtual));
    }

    [Fact]
    public void FindsTheManifestUnderProperties()
    {
        Assert.Equal(@"C:\Src\Notes\Properties\WMAppManifest.xml", Common.GetPathFileManifest(Notes()));
        // The manifest is found among the Properties folder's children and returned as the same
        // item instance.
        Assert.Same(Manifest, Common.GetManifestWp(Properties));
        Assert.Null(Common.GetManifestWp(Images));
        // A folder with null children, or a project with null items, gives an empty string rather
        // than throwing.
        Assert.Equal(string.Empty, Common.GetPathFileManifest(Virtual));
        Assert.Equal(string.Empty, Common.GetPathFileManifest(Project(null)));
    }

    [Fact]
    public void ListsProjectRelativePathsOfTheGivenExtensionsInAnyCase()
    {
        var project = Notes();

        // Paths are made relative to the project file's folder, C:\Src\Notes\, so
        // C:\Src\Notes\Images\Tile.PNG becomes Images\Tile.PNG. Several extensions may be given.
        Assert.Equal(new List<string> { @"Images\Tile.PNG" }, Common.GetListFilesFromProject(project, ".PNG", ".JPG"));
        // App.xaml matches ".XAML", so the extension compare ignores case.
        Assert.Equal(new List<string> { "App.xaml" }, Common.GetListFilesFromProject(project, ".XAML"));
        Assert.Empty(Common.GetListFilesFromProject(project, ".BMP"));
    }

    [Fact]
    public void TakesTheTargetDeviceFromTheToolBarBoxNamingADevice()
    {
        var configuration = new Mock<CommandBarComboBox>();
        configuration.Setup(c => c.Text).Returns("Debug");
        var device = new Mock<CommandBarComboBox>();
        device.Setup(c => c.Text).Returns("Windows Phone Device");
        var controls = new Mock<CommandBarControls>();
        // The bar holds a plain control, a combo showing "Debug" and a combo showing the device.
        // The device combo's text is the expected result.
        controls.Setup(c => c.GetEnumerator()).Returns(() => new object[] { new Mock<CommandBarControl>().Object, configuration.Object, device.Object }.GetEnumerator());
        var bar = new Mock<CommandBar>();
        bar.Setup(b => b.Controls).Returns(controls.Object);
        var bars = new Mock<CommandBars>();
        bars.Setup(b => b.GetEnumerator()).Returns(() => new[] { bar.Object }.GetEnumerator());
        var dte = new Mock<DTE2>();
        dte.Setup(d => d.CommandBars).Returns(bars.Object);

        Assert.Equal("Windows Phone Device", Common.GetTargetDevice(dte.Object));
        // A DTE2 mock with nothing set up yields an empty string.
        Assert.Equal(string.Empty, Common.GetTargetDevice(new Mock<DTE2>().Object));
    }
}
