/*
 * Tests helpers from Welvidex.Bim.Tools.Managed. They cover the recent-files list kept in an XML
 * store for each application and category, deletion on such an XML tree, DeserializeHelper's
 * attribute parsers and ImplicitNullableBool's fallback to a default. The recent-files test writes
 * real empty files in a temporary folder, because entries whose files no longer exist are pruned
 * when the list is read.
 */
using System.Xml;
using Welvidex.Bim.Tools.Managed;
using Welvidex.DataTypes;
using Xunit;

namespace Welvidex.Bim.Tools.Tests;

public class HelperTests
{
    [Fact]
    public void RecentFiles_AddGetTrimAndPrune()
    {
        string folder = Directory.CreateTempSubdirectory("recent").FullName;
        string[] files = ["a.dwg", "b.dwg", "c.dwg"];
        files = files.Select(f => Path.Combine(folder, f)).ToArray();
        foreach (string f in files) File.WriteAllText(f, "");

        // With a maximum of 2, three adds leave the two newest with the newest at index 0, so
        // a.dwg drops out and index 2 gives null.
        foreach (string f in files) Assert.True(RecentFilesCs.AddFile("TestApp", "Models", f, 2));
        Assert.Equal(files[2], RecentFilesCs.GetFile("TestApp", "Models", 0));
        Assert.Equal(files[1], RecentFilesCs.GetFile("TestApp", "Models", 1));
        Assert.Null(RecentFilesCs.GetFile("TestApp", "Models", 2));

        // Adding a file already in the list moves it to the front without duplicating it, so the
        // order becomes b, c.
        Assert.True(RecentFilesCs.AddFile("TestApp", "Models", files[1], 2));
        Assert.Equal([files[1], files[2]], RecentFilesCs.GetAllFiles("TestApp", "Models"));

        File.Delete(files[1]);
        // Once b.dwg is deleted on disk, the next read leaves it out.
        Assert.Equal([files[2]], RecentFilesCs.GetAllFiles("TestApp", "Models"));
        string store = RecentFilesCs.GetXmlFile("TestApp", "Models");
        // The XML store also counts one entry, so the pruning was written to the store and not
        // only filtered on read.
        Assert.Equal(1, RecentFilesCs.GetFileCount(store));
        // An empty application name gives no store path, only null.
        Assert.Null(RecentFilesCs.GetXmlFile("", "Models"));
    }

    [Fact]
    public void RecentFiles_DeleteAtIndexAndInRange()
    {
        var doc = new XmlDocument();
        doc.LoadXml("<Recent><FileName>1</FileName><FileName>2</FileName><FileName>3</FileName></Recent>");
        XmlElement root = doc.DocumentElement!;

        // The index is zero-based, so deleting index 1 removes "2" and leaves "13"; an index past
        // the end returns false and changes nothing.
        Assert.True(RecentFilesCs.DeleteFileAtIndex(root, 1));
        Assert.False(RecentFilesCs.DeleteFileAtIndex(root, 5));
        Assert.Equal("13", root.InnerText);
        // Deleting from index 1 onward keeps only the first entry, and a null root returns false
        // instead of throwing.
        Assert.True(RecentFilesCs.DeleteFilesInRange(root, 1));
        Assert.Equal("1", root.InnerText);
        Assert.False(RecentFilesCs.DeleteFilesInRange(null!, 1));
    }

    private static XmlAttribute Attribute(string value)
    {
        var attribute = new XmlDocument().CreateAttribute("v");
        attribute.Value = value;
        return attribute;
    }

    [Fact]
    public void DeserializeHelper_ParsesAttributes()
    {
        double d = 0;
        // "1,5" parses as 1.5, so a comma is read as the decimal separator. "1,234.5", which has
        // both separators, is rejected, and a null attribute gives false.
        Assert.True(DeserializeHelper.TryParseDoubleAttribute(Attribute("1,5"), ref d));
        Assert.Equal(1.5, d);
        Assert.False(DeserializeHelper.TryParseDoubleAttribute(Attribute("1,234.5"), ref d));
        Assert.False(DeserializeHelper.TryParseDoubleAttribute(null!, ref d));

        float f = 0;
        Assert.True(DeserializeHelper.TryParseSingleAttribute(Attribute("2.25"), ref f));
        Assert.Equal(2.25f, f);

        // A failed Int32 parse sets the target to 0, so the starting 7 is lost.
        int i = 7;
        Assert.False(DeserializeHelper.TryParseInt32Attribute(Attribute("x"), ref i));
        Assert.Equal(0, i);
        long l = 0;
        Assert.True(DeserializeHelper.TryParseInt64Attribute(Attribute("9000000000"), ref l));
        Assert.Equal(9000000000L, l);

        bool b = false;
        // Bool parsing trims spaces and ignores case, but "1" is not read as true.
        Assert.True(DeserializeHelper.TryParseBoolAttribute(Attribute(" TRUE "), ref b));
        Assert.True(b);
        Assert.False(DeserializeHelper.TryParseBoolAttribute(Attribute("1"), ref b));
    }

    [Fact]
    public void ImplicitNullableBool_FallsBackToItsDefault()
    {
        // A null value reads as false when used as a bool but stays null as a bool?, and setting
        // DefaultValue changes what the null reads as.
        ImplicitNullableBool unset = (bool?)null;
        Assert.False(unset);
        Assert.Null((bool?)unset);
        unset.DefaultValue = true;
        Assert.True(unset);
        Assert.Equal("True", unset.ToString());

        // A value that was set wins over DefaultValue, and HasValue reports that it was set.
        ImplicitNullableBool set = false;
        set.DefaultValue = true;
        Assert.False(set);
        Assert.True(set.HasValue);
    }
}
