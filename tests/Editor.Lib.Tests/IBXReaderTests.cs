/*
 * Hand-assembles a small IBX document, converts it to XML with IBXReader and compares a compact
 * text rendering of the resulting tree. It then checks that a wrong header, a wrong version or an
 * overlong string throws InvalidDataException with a recognisable message.
 */
using System.Text;
using System.Xml.Linq;
using Editor.Lib.Legacy.BIG.IBX;

namespace Editor.Lib.Tests;

public class IBXReaderTests
{
    /// <summary>
    /// Class names, property names and string values are all looked up by index in this table; for
    /// example, index 11 is "Home Kit".
    /// </summary>
    static readonly string[] Strings =
        ["root", "child", "tiny", "small", "medium", "large", "ratio", "enabled", "title", "label", "name", "Home Kit", "Away Kit", "Third"];

    /// <summary>
    ///     Header, string table, property table (one value of each kind), then a root class of seven
    ///     properties holding a child class of two.
    /// </summary>
    static byte[] BuildIbx(string header = "IBX1")
    {
        // The header is followed by the string count as a single byte.
        List<byte> bytes = [.. Encoding.ASCII.GetBytes(header), (byte)Strings.Length];
        foreach (string text in Strings)
        {
            // Each string is a length byte, then the UTF-8 text with a NUL terminator.
            bytes.Add((byte)text.Length);
            bytes.AddRange(Encoding.UTF8.GetBytes(text + "\0"));
        }

        // Nine property values follow. The expected XML shows 0x12 0x34 read as 4660 and 0x00 0x01
        // 0x86 0xA0 read as 100000, both big-endian.
        bytes.Add(9);
        bytes.Add(0x05);
        bytes.AddRange([0x10, 200]);
        bytes.AddRange([0x20, 0x12, 0x34]);
        bytes.AddRange([0x30, 0x00, 0x01, 0x86, 0xA0]);
        bytes.Add(0xB0);
        bytes.AddRange(BitConverter.GetBytes(1.5f));
        bytes.Add(0x41);
        bytes.Add(0xC0 | 11);
        bytes.AddRange([0xD0, 12]);
        bytes.AddRange([0xE0, 0x00, 13]);

        // The class bytes that follow tie string indices to the property entries; the expected
        // output in the first test fixes what they must produce.
        bytes.Add(0);
        bytes.AddRange([0, 0, 7, 1, 2, 0, 3, 1, 4, 2, 5, 3, 6, 4, 7, 5, 8, 6]);
        bytes.AddRange([0, 1, 2, 0, 9, 7, 10, 8]);
        return [.. bytes];
    }

    static XElement ToXml(byte[] ibx)
    {
        using MemoryStream output = new();
        using (IBXReader reader = new(new MemoryStream(ibx)))
        {
            reader.WriteXml(output);
        }

        // The XML is decoded as ASCII, so this parse relies on the reader's output staying in that
        // range.
        return XDocument.Parse(Encoding.ASCII.GetString(output.ToArray())).Root!;
    }

    /// <summary>
    /// Renders an element as its name followed by its properties and then its nested classes, so
    /// one string comparison covers the whole tree.
    /// </summary>
    static string Describe(XElement element) =>
        element.Name + "(" + string.Join(" ", element.Elements("property").Select(p =>
            $"{p.Attribute("name")!.Value}:{p.Attribute("type")!.Value}={p.Attribute("value")!.Value}"))
        + string.Concat(element.Elements().Where(e => e.Name != "property").Select(Describe)) + ")";

    [Fact]
    public void WritesEachPropertyKindAndNestedClasses()
    {
        const string expected = "root(tiny:int=5 small:int=200 medium:int=4660 large:int=100000 ratio:float=1.5 " +
                                "enabled:bool=true title:string=Home Kit" +
                                "child(label:string=Away Kit name:string=Third))";

        Assert.Equal(expected, Describe(ToXml(BuildIbx())));
        // With 16 extra bytes in front, the reader still finds the header and yields the same
        // tree.
        Assert.Equal(expected, Describe(ToXml([.. Enumerable.Repeat((byte)0xAB, 16), .. BuildIbx()])));
    }

    [Fact]
    public void RejectsWhatIsNotSupportedIbx()
    {
        byte[] notIbx = Encoding.ASCII.GetBytes("this is plain text, no header");
        byte[] wrongVersion = BuildIbx("IBX2");
        byte[] stringPastEnd = [.. Encoding.ASCII.GetBytes("IBX1"), 1, 0x40, 0xFF, (byte)'a', (byte)'b', 0];

        Assert.Contains("not IBX", Assert.Throws<InvalidDataException>(() => ToXml(notIbx)).Message);
        Assert.Contains("version", Assert.Throws<InvalidDataException>(() => ToXml(wrongVersion)).Message);
        // The declared string length runs past the end of the data.
        Assert.Contains("String length", Assert.Throws<InvalidDataException>(() => ToXml(stringPastEnd)).Message);
    }
}
