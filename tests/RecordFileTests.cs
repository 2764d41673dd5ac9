/*
 * Round-trips a Record through the JSON and compressed file extensions and checks what lands on
 * disk. Sample builds one record with a command of each kind and points its image commands at PNGs
 * made by Png. AssertLoaded checks the loaded commands against that record, including values that
 * are not written back. Other tests read the raw JSON to check which keys each mode writes, open
 * the archive to list its entries, or feed hand-written JSON to FromJsonFile. Every file lives in
 * a per-instance temporary folder that Dispose removes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Cef.Replay.Model;
using Cef.Replay.Model.Extensions;
using Newtonsoft.Json.Linq;
using Xunit;
using Record = Cef.Replay.Model.Record;

public sealed class RecordFileTests : IDisposable
{
    /// <summary>
    /// The folder is created at field initialisation, so each instance has it before any test body
    /// runs; FullName gives the absolute path compared later.
    /// </summary>
    readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rec" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    string Png(string name)
    {
        var path = Path.Combine(_dir, name);
        // An 8 by 6 image with one lime pixel is small but has fixed bytes, which the archive test
        // compares.
        using (var bmp = new Bitmap(8, 6))
        {
            bmp.SetPixel(2, 3, Color.Lime);
            bmp.Save(path, ImageFormat.Png);
        }
        return path;
    }

    /// <summary>
    /// Some values here are set to be dropped on save: the time of day, the Value of the extract
    /// step and the Index of the tab open step.
    /// </summary>
    Record Sample(string clickPng, string extractPng) => new Record
    {
        CreationDate = new DateTime(2024, 5, 6, 13, 14, 15),
        Commands =
        {
            new NavigateCommand { Url = "https://example.org/", Comment = "start" },
            new TypeTextCommand { Text = "hello" },
            new TypeCharCommand { KeyCode = 65, ControlKeyPressed = true, ShiftKeyPressed = true },
            new MouseCommand { Mode = MouseCommandKind.Click, Button = 1, X = 10, Y = 20 },
            new ImageCommand { Mode = ImageCommandKind.Click, Image = clickPng, ConfidenceLevel = 0.8f, ClickHowMode = ClickHowModes.Ctrl_Click, Value = "typed" },
            new ImageCommand { Mode = ImageCommandKind.Extract, Image = extractPng, ExtractType = ImageExtractType.TABLE, ExtractPosition = 2, ExtractOCRLanguage = "DE", Value = "not saved" },
            new DragDropCommand { Image1 = clickPng, ConfidenceLevel1 = 0.7f },
            new ParameterCommand { Name = "Proxy", Value = "host:8080" },
            new WaitCommand { Delay = 1500 },
            new TabCommand { Mode = TabCommandMode.Switch, Index = 2 },
            new TabCommand { Mode = TabCommandMode.Open, Index = 5, Url = "https://example.com/" },
            new MouseMoveCommand { Image = clickPng, MoveMode = MoveModes.Up },
            new InactiveCommand { Comment = "off" },
        }
    };

    // Every command comes back as its own class with the values it saved.
    static void AssertLoaded(Record r)
    {
        // Only the date survives: the 13:14:15 set in Sample comes back as midnight.
        Assert.Equal(new DateTime(2024, 5, 6), r.CreationDate);
        var c = r.Commands;
        Assert.Equal(13, c.Count);
        var nav = Assert.IsType<NavigateCommand>(c[0]);
        Assert.Equal(("https://example.org/", "start", "Navigate"), (nav.Url, nav.Comment, nav.Type));
        Assert.Equal("hello", Assert.IsType<TypeTextCommand>(c[1]).Text);
        var key = Assert.IsType<TypeCharCommand>(c[2]);
        // AltKeyPressed was never set and comes back false.
        Assert.Equal((65, true, true, false), (key.KeyCode, key.ControlKeyPressed, key.ShiftKeyPressed, key.AltKeyPressed));
        var mouse = Assert.IsType<MouseCommand>(c[3]);
        // Delta was not set and comes back null.
        Assert.Equal((MouseCommandKind.Click, 1, 10, 20, (int?)null), (mouse.Mode, mouse.Button, mouse.X, mouse.Y, mouse.Delta));
        var click = Assert.IsType<ImageCommand>(c[4]);
        // The image path comes back as a bare file name, though Sample passed a full path.
        Assert.Equal((ImageCommandKind.Click, "click.png", 0.8f, ClickHowModes.Ctrl_Click, "typed"),
            (click.Mode, click.Image, click.ConfidenceLevel, click.ClickHowMode, click.Value));
        var extract = Assert.IsType<ImageCommand>(c[5]);
        // The Value given to the extract step is not saved, so it loads as null.
        Assert.Equal((ImageCommandKind.Extract, "extract.png", ImageExtractType.TABLE, 2, "DE", (string)null),
            (extract.Mode, extract.Image, extract.ExtractType, extract.ExtractPosition, extract.ExtractOCRLanguage, extract.Value));
        var drag = Assert.IsType<DragDropCommand>(c[6]);
        Assert.Equal(("click.png", 0.7f, (string)null), (drag.Image1, drag.ConfidenceLevel1, drag.Image2));
        var p = Assert.IsType<ParameterCommand>(c[7]);
        Assert.Equal(("Proxy", (object)"host:8080"), (p.Name, p.Value));
        Assert.Equal(1500, Assert.IsType<WaitCommand>(c[8]).Delay);
        var sw = Assert.IsType<TabCommand>(c[9]);
        Assert.Equal((TabCommandMode.Switch, 2), (sw.Mode, sw.Index));
        var open = Assert.IsType<TabCommand>(c[10]);
        // Index 5 was given, but the open mode writes only Url and Mode, so Index loads as 0.
        Assert.Equal((TabCommandMode.Open, 0, "https://example.com/"), (open.Mode, open.Index, open.Url));
        var move = Assert.IsType<MouseMoveCommand>(c[11]);
        // Sample set no confidence level for the move step, yet it loads as 0.5.
        Assert.Equal(("click.png", 0.5f, MoveModes.Up), (move.Image, move.ConfidenceLevel, move.MoveMode));
        Assert.Equal(("Inactive", "off"), (Assert.IsType<InactiveCommand>(c[12]).Type, c[12].Comment));
    }

    [Fact]
    public void JsonFile_SavesAndLoadsEveryCommandType()
    {
        var path = Sample(Png("click.png"), Png("extract.png")).ToJsonFile(Path.Combine(_dir, "macro.json"));

        var loaded = new Record();
        loaded.FromJsonFile(path);

        // FromJsonFile keeps the path it read from.
        Assert.Equal(path, loaded.Filepath);
        AssertLoaded(loaded);
    }

    [Fact]
    public void CompressedFile_HoldsJsonAndImages_AndLoadsBack()
    {
        var see = Sample(Png("click.png"), Png("extract.png")).ToCompressedFile(Path.Combine(_dir, "macro.see"));

        Assert.Equal(Path.Combine(_dir, "macro.see"), see);
        // The staging folder and the JSON written beside the archive are gone.
        Assert.Equal(new[] { "click.png", "extract.png", "macro.see" }, Directory.GetFileSystemEntries(_dir).Select(Path.GetFileName).OrderBy(n => n));
        var unpacked = Path.Combine(_dir, "unpacked");
        ZipFile.ExtractToDirectory(see, unpacked);
        // Inside the archive the JSON takes the archive's base name, macro.json, and sits beside
        // the two images.
        Assert.Equal(new[] { "click.png", "extract.png", "macro.json" }, Directory.GetFiles(unpacked).Select(Path.GetFileName).OrderBy(n => n));
        // The packed image is a byte-for-byte copy of the original file.
        Assert.Equal(File.ReadAllBytes(Path.Combine(_dir, "click.png")), File.ReadAllBytes(Path.Combine(unpacked, "click.png")));

        var loaded = new Record();
        loaded.FromJsonFile(Path.Combine(unpacked, "macro.json"));
        AssertLoaded(loaded);
    }

    // Each mode writes only its own fields; paths are cut to file names; unset flags are left out.
    [Fact]
    public void SerializeJson_WritesOnlyTheFieldsOfEachMode()
    {
        // The paths are built but no files are created there, and ToJsonFile still writes the JSON
        // with just the file names.
        var cmds = (JArray)JObject.Parse(File.ReadAllText(Sample(Path.Combine(_dir, "click.png"), Path.Combine(_dir, "extract.png")).ToJsonFile(Path.Combine(_dir, "m.json"))))["Commands"];
        // Lists a command's keys in written order, so each expected string checks both which keys
        // appear and their order.
        string Keys(int i) => string.Join(",", ((JObject)cmds[i]).Properties().Select(p => p.Name));

        // AltKeyPressed is false and is left out.
        Assert.Equal("Type,KeyCode,ControlKeyPressed,ShiftKeyPressed", Keys(2));
        Assert.Equal("Type,Mode,Button,X,Y", Keys(3));
        Assert.Equal("Type,Mode,Image,ConfidenceLevel,ClickHowMode,Value", Keys(4));
        Assert.Equal(("click.png", "Ctrl_Click"), ((string)cmds[4]["Image"], (string)cmds[4]["ClickHowMode"]));
        // The extract mode writes its fields under the names Extract, Position and OCRLanguage,
        // and writes no Value.
        Assert.Equal("Type,Mode,Image,ConfidenceLevel,Extract,Position,OCRLanguage", Keys(5));
        Assert.Equal(("extract.png", "TABLE"), ((string)cmds[5]["Image"], (string)cmds[5]["Extract"]));
        // Image2 is null and is omitted.
        Assert.Equal("Type,Image1,ConfidenceLevel1", Keys(6));
        // The switch mode writes Index and Mode but no Url; the open mode writes Url and Mode but
        // no Index.
        Assert.Equal("Type,Index,Mode", Keys(9));
        Assert.Equal("Type,Url,Mode", Keys(10));
    }

    // Older type names load into the class that replaced them and keep their own name.
    [Theory]
    [InlineData("ClickRelative", typeof(ImageCommand))]
    [InlineData("MoveRelative", typeof(MouseMoveCommand))]
    [InlineData("InActive", typeof(InactiveCommand))]
    public void FromJsonFile_MapsTypeNamesToClasses(string type, Type expected)
    {
        var path = Path.Combine(_dir, "alias.json");
        // Only CreationDate and one command with an Image are given.
        File.WriteAllText(path, "{\"CreationDate\":\"2020-01-02\",\"Commands\":[{\"Type\":\"" + type + "\",\"Image\":\"a.png\"}]}");

        var record = new Record();
        record.FromJsonFile(path);

        var command = Assert.Single(record.Commands);
        Assert.IsType(expected, command);
        // Type keeps the alias as written, not the name of the class it loaded into.
        Assert.Equal(type, command.Type);
    }

    [Fact]
    public void FromJsonFile_UnknownTypeStopsTheLoad()
    {
        var path = Path.Combine(_dir, "bad.json");
        File.WriteAllText(path, "{\"Commands\":[{\"Type\":\"Navigate\",\"Url\":\"u\"},\n{\"Type\":\"Teleport\"}]}");
        var record = new Record();

        var ex = Assert.Throws<InvalidOperationException>(() => record.FromJsonFile(path));

        Assert.StartsWith("Unknown Command type 'Teleport' at line 2", ex.Message);
        // The Navigate command parsed before the failure is not kept: a failed load leaves
        // Commands empty.
        Assert.Empty(record.Commands);
    }

    // The recorder looks for drag-and-drop and search-area images beside the other images of the
    // archive, so ToCompressedFile packs them too.
    [Fact]
    public void CompressedFile_PacksDragDropAndSearchAreaImages()
    {
        // Image1, Image2 and the search area image are three separate files that must all end up
        // in the archive.
        var record = new Record { Commands = { new DragDropCommand { Image1 = Png("from.png"), Image2 = Png("to.png") }, new LimitSearchAreaCommand { Image = Png("area.png") } } };

        // The JSON entry is named after the archive: drag.json.
        using (var zip = ZipFile.OpenRead(record.ToCompressedFile(Path.Combine(_dir, "drag.see"))))
            Assert.Equal(new[] { "area.png", "drag.json", "from.png", "to.png" }, zip.Entries.Select(e => e.Name).OrderBy(n => n));
    }

    // A ".see" in a folder name (a user "joe.seeger") is not taken for the archive's extension.
    [Fact]
    public void CompressedFile_SavesInAFolderWithSeeInItsName()
    {
        var dir = Directory.CreateDirectory(Path.Combine(_dir, "joe.seeger")).FullName;

        var see = new Record { Commands = { new NavigateCommand { Url = "u" } } }.ToCompressedFile(Path.Combine(dir, "macro.see"));

        Assert.Equal(Path.Combine(dir, "macro.see"), see);
        // Only the archive is left in that folder, with no staging folder or JSON beside it.
        Assert.Equal(new[] { "macro.see" }, Directory.GetFileSystemEntries(dir).Select(Path.GetFileName));
    }
}
