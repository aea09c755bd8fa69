/*
 * Checks the rules outside the form directly: looking up locales by culture tag, and reading
 * PackageProperties.xml into PackagePropertiesStruct from bytes or from a file, including its
 * defaults and the values it rejects.
 */
using System;
using System.IO;
using System.Text;
using Office_2010_Starter_Offline_Setup_Tool;
using Xunit;

public class RulesTests
{
    [Fact]
    public void KnownLocalesFindMatchesTheWholeTagIgnoringCase()
    {
        // A prefix of a tag, such as en for en-us, finds nothing, and neither does an empty string
        // or null.
        KnownLocales Locales = new KnownLocales();
        Assert.Equal("en-us", Locales.Find("EN-US").CultureName);
        Assert.Equal("sr-latn-cs", Locales.Find("sr-Latn-CS").CultureName);
        Assert.Null(Locales.Find("sr-latn"));
        Assert.Null(Locales.Find("en"));
        Assert.Null(Locales.Find(""));
        Assert.Null(Locales.Find(null));
    }

    /// <summary>
    /// Builds a one-file listing whose File element takes the given extra attributes.
    /// </summary>
    private static string Package(string FileAttributes)
    {
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?><PackageProperties ProductId=\"P1\"><Files><File ID=\"1\" RelativePath=\"a.cab\" ServerLocation=\"http://host/a.cab\" " + FileAttributes + " /></Files></PackageProperties>";
    }

    [Fact]
    public void PackagePropertiesLoadFromDataAndFromFile()
    {
        // 3000000000 exceeds int.MaxValue (2147483647), so ByteSize must be read as a 64-bit
        // value.
        string Xml = Package("ByteSize=\"3000000000\" Version=\"2\"");
        string FilePath = Path.GetTempFileName();
        File.WriteAllText(FilePath, Xml);
        // Both loaders must give the same result for the same XML.
        foreach (PackagePropertiesStruct Properties in new[] { PackagePropertiesManager.LoadStructureFromData(Encoding.UTF8.GetBytes(Xml)), PackagePropertiesManager.LoadStructureFromFile(FilePath) })
        {
            Assert.Equal("P1", Properties.ProductId);
            PackagePropertiesFileStruct File = Assert.Single(Properties.Files);
            Assert.Equal(3000000000L, File.ByteSize);
            // A File with no RelativeRoot attribute gets DeviceRoot.
            Assert.Equal(RelativeRootEnum.DeviceRoot, File.RelativeRoot);
            Assert.Equal("http://host/a.cab", File.ServerLocation);
            // DestinationPath is not part of the XML and stays null after loading.
            Assert.Null(File.DestinationPath);
        }
        Assert.Equal(RelativeRootEnum.PackageRoot, PackagePropertiesManager.LoadStructureFromData(Encoding.UTF8.GetBytes(Package("ByteSize=\"1\" RelativeRoot=\"PackageRoot\""))).Files[0].RelativeRoot);
        // A listing with no Files element yields an empty list rather than null.
        Assert.Empty(PackagePropertiesManager.LoadStructureFromData(Encoding.UTF8.GetBytes("<PackageProperties ProductId=\"P1\" />")).Files);
    }

    [Theory]
    [InlineData("ByteSize=\"big\"")]
    [InlineData("ByteSize=\"1\" RelativeRoot=\"packageroot\"")]
    public void PackagePropertiesWithABadValueThrow(string FileAttributes)
    {
        // A non-numeric size and a RelativeRoot whose case differs from the enum name both fail
        // with InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => PackagePropertiesManager.LoadStructureFromData(Encoding.UTF8.GetBytes(Package(FileAttributes))));
    }
}
