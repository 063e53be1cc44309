/*
 * Tests the helper utilities. JsonProcessor parses objects, arrays, nulls and escapes, returning
 * values as strings and giving null for input it cannot use. DpObject.ToString reads back through
 * JsonProcessor. DpTools parses dates and splits paths, the cipher round-trips, and the board
 * reads "name: value" configuration lines, skipping comments.
 */
using NorneFen;
using NorneFen.Utils;
using Xunit;

public class UtilsTests
{
    [Fact]
    public void JsonProcessorReadsObjectsArraysNullsAndEscapes()
    {
        var o = JsonProcessor.GetObjectFromJSON("{ \"a\" : \"x\\\"y\\n\", \"u\": \"Ra\\u010Dun 1\\/2\", \"n\": 12, \"z\": null, \"q\": \"null\", \"in\": {\"k\": [1, \"two\", {\"c\": true}]}, \"e\": [] }");
        Assert.Equal("x\"y\n", o.GetString("a"));
        Assert.Equal("Račun 1/2", o.GetString("u"));
        Assert.Equal("12", o.GetString("n"));
        Assert.Null(o.GetValue("z"));
        Assert.Equal("null", o.GetString("q"));
        var arr = ((DpObject)o.GetValue("in")).GetArray("k").Cast<object>().ToList();
        // Numbers and booleans come back as their text, e.g. 1 as "1" and true as "true".
        Assert.Equal("1", arr[0]);
        Assert.Equal("two", arr[1]);
        Assert.Equal("true", ((DpObject)arr[2]).GetString("c"));
        Assert.Empty(o.GetArray("e"));
        Assert.Equal(2, JsonProcessor.GetArrayFromJSON("[{\"id\":1},{\"id\":2}]").Cast<object>().Count());
        // Empty input gives null, and so does GetArrayFromJSON given an object.
        Assert.Null(JsonProcessor.GetObjectFromJSON(""));
        Assert.Null(JsonProcessor.GetArrayFromJSON("{}"));
    }

    [Fact]
    public void DpObjectToStringIsReadBackByJsonProcessor()
    {
        var o = new DpObject();
        o.SetValue("name", "Firma");
        o.SetValue("count", 3);
        o.SetValue("none", null);
        var back = JsonProcessor.GetObjectFromJSON(o.ToString());
        Assert.Equal("Firma", back.GetString("name"));
        Assert.Equal("3", back.GetString("count"));
        Assert.Null(back.GetValue("none"));
    }

    [Fact]
    public void DpToolsReadDatesAndSplitPaths()
    {
        Assert.Equal(20240305, DpTools.DateToInt("2024-03-05"));
        // Only yyyy-MM-dd is read; any other form gives null.
        Assert.Null(DpTools.DateToInt("5.3.2024"));
        // The path splits after the last separator of either kind and keeps it, so the path ends
        // with "/"; with no separator the path is empty.
        DpTools.DetermineFileNameAndPath("C:\\out\\sub/inv.xml", out var name, out var path);
        Assert.Equal("inv.xml", name);
        Assert.Equal("C:\\out\\sub/", path);
        DpTools.DetermineFileNameAndPath("inv.xml", out name, out path);
        Assert.Equal(("inv.xml", ""), (name, path));
    }

    [Fact]
    public void CeasarCipherRoundTripsWithTheUserNameKey()
    {
        var key = CeasarCipher.MakeKeyFromUserName("user@firma.rs");
        // The text includes "~" and a space, and Decipher with the same key must give it back
        // unchanged.
        var secret = CeasarCipher.Encipher("Lozinka~123 ", key);
        Assert.NotEqual("Lozinka~123 ", secret);
        Assert.Equal("Lozinka~123 ", CeasarCipher.Decipher(secret, key));
    }

    [Fact]
    public void SetConfigFilePathReadsTheFile()
    {
        var file = Path.Combine(TestData.NewHome(), "config.txt");
        // Lines starting with "#" are skipped, and each other line splits at its first colon with
        // both sides trimmed; GetValue throws for a name it does not hold.
        File.WriteAllLines(file, new[] { "# a comment: not read", "server: http://localhost:1", "  name : value with: colon" });
        var board = new DpControlBoard();
        board.SetConfigFilePath(file);
        // dpConfigurationHandler is private, so it is read by reflection.
        var handler = (DpConfigurationHandler)typeof(DpControlBoard)
            .GetField("dpConfigurationHandler", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(board)!;
        Assert.Equal("http://localhost:1", handler.GetValue("server"));
        Assert.Equal("value with: colon", handler.GetValue("name"));
        Assert.Throws<Exception>(() => handler.GetValue("# a comment"));
    }
}
