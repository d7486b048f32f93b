using System;
using System.Globalization;
using System.Threading;
using Microsoft.VisualStudio.Shell.Interop;
using WindowsPhoneToolbox;
using WindowsPhoneToolbox.Util;
using Xunit;

public class CommonTests : EmulatorTest
{
    [Fact]
    public void UnescapesTheFiveXmlEntitiesInOnePassAndLeavesBareCharacters()
    {
        Assert.Equal("&<>\"'", Common.XmlUnescape("&amp;&lt;&gt;&quot;&apos;"));
        // This shows the single pass: the "&" made from "&amp;" is not joined with "lt;".
        Assert.Equal("&lt; stays text", Common.XmlUnescape("&amp;lt; stays text"));
        Assert.Equal("a & b < c", Common.XmlUnescape("a & b < c"));
    }

    [Fact]
    public void ConvertsXmlBooleansWithTheirDefaultAndRefusesOtherValues()
    {
        Assert.True(Common.XmlBoolConvert(string.Empty, true));
        Assert.False(Common.XmlBoolConvert(string.Empty, false));
        Assert.True(Common.XmlBoolConvert("true", false));
        Assert.True(Common.XmlBoolConvert("1", false));
        Assert.False(Common.XmlBoolConvert("false", true));
        Assert.False(Common.XmlBoolConvert("0", true));
        // "yes" is not an XML boolean, so the conversion throws rather than falling back to the
        // default.
        Assert.Throws<FormatException>(() => Common.XmlBoolConvert("yes", false));
    }

    [Fact]
    public void ConvertsBitsPerPixelWithSixteenAsDefault()
    {
        Assert.Equal("16", Common.XmlBitPixelConvert(string.Empty));
        Assert.Equal("32", Common.XmlBitPixelConvert(" 32 "));
        // An unsupported value comes back unchanged, because reporting it is the caller's job.
        Assert.Equal("24", Common.XmlBitPixelConvert("24"));
    }

    [Fact]
    public void AcceptsOnlyDigitsAsNumericInput()
    {
        Assert.True(Common.AreAllValidNumericChars("0123456789"));
        Assert.False(Common.AreAllValidNumericChars("1a"));
        Assert.False(Common.AreAllValidNumericChars("-1"));
    }

    [Fact]
    public void FormatsSizes()
    {
        // FormatBytes uses the current culture, so the invariant culture pins "1.5" against "1,5".
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal("512 B", Common.FormatBytes(512));
        Assert.Equal("1.5 KB", Common.FormatBytes(1536));
        Assert.Equal("3 MB", Common.FormatBytes(3 * 1024 * 1024));
    }

    [Fact]
    public void StatusFollowsTheConnectionAndTheDebuggerMode()
    {
        // Design matches neither Run nor Break, so nothing is appended.
        WindowsPhoneToolboxPackage.DbgmodeNew = DBGMODE.DBGMODE_Design;
        Assert.Equal(Resources.Disconnected, Common.GetStatus());

        ConnectEmulator();
        WindowsPhoneToolboxPackage.DbgmodeNew = DBGMODE.DBGMODE_Run;
        Assert.Equal(Resources.Connected + Resources.DebugRun, Common.GetStatus());
        // The Enc bit must not hide Break: the mask keeps both texts.
        WindowsPhoneToolboxPackage.DbgmodeNew = DBGMODE.DBGMODE_Break | DBGMODE.DBGMODE_Enc;
        Assert.Equal(Resources.Connected + Resources.DebugBreak + Resources.DebugEnc, Common.GetStatus());

        WPhoneDevice.Disconnect();
        // Disconnecting leaves the debugger mode alone, so only the connection text changes.
        Assert.Equal(Resources.Disconnected + Resources.DebugBreak + Resources.DebugEnc, Common.GetStatus());
    }
}
