/*
 * Tests three areas of the program. HtmlTableToCsvConverter turns an HTML table into quoted CSV
 * lines, and the tests cover how it spreads rowspan and colspan cells, pads short rows, and drops
 * empty rows and an empty first column. The integer extensions ToChar and IsChar read Windows key
 * codes on a French keyboard layout. A Record saved to JSON reloads its Wpf commands as their base
 * command types while keeping the Wpf type names.
 */
using System.IO;
using System.Linq;
using Cef.Replay.Engine.Wpf;
using Cef.Replay.Model;
using Cef.Replay.Model.Extensions;
using HtmlTableToCsvScrapper;
using Xunit;
using Record = Cef.Replay.Model.Record;

public class CefEngineTests
{
    [Fact]
    public void TableToCsvFillsColspanAndRowspanAndPadsShortRows()
    {
        // The grid this table produces: the cell with rowspan 2 fills column 0 of rows 2 and 3,
        // and the cell with colspan 2 covers columns 1 and 2 of row 2.
        var csv = HtmlTableToCsvConverter.Convert(
            "<table><tr><th>A</th><th>B</th><th>C</th></tr>" +
            "<tr><td rowspan=\"2\">r</td><td colspan=\"2\">wide</td></tr>" +
            "<tr><td>x</td></tr></table>", ";").ToList();

        // The colspan text appears only in its first column and the column after it stays empty,
        // while the rowspan text "r" repeats in the third row; "x" then lands in column 1, and
        // column 2 is padded with an empty quoted field.
        Assert.Equal(new[] { "\"A\";\"B\";\"C\"", "\"r\";\"wide\";\"\"", "\"r\";\"x\";\"\"" }, csv);
    }

    [Fact]
    public void TableToCsvDropsEmptyRowsAndAnAllEmptyFirstColumn()
    {
        // The first row is dropped because all of its cells are empty. After that, column 0 holds
        // only "" and " ", so a cell of white space counts as empty and the whole column is
        // dropped.
        var csv = HtmlTableToCsvConverter.Convert(
            "<table><tr><td></td><td></td></tr><tr><td></td><td>x</td></tr><tr><td> </td><td>y</td></tr></table>", ",").ToList();

        Assert.Equal(new[] { "\"x\"", "\"y\"" }, csv);
    }

    [Fact]
    public void TableToCsvTakesARowWithoutCellsAndNoRowsAtAll()
    {
        // The empty <tr> adds no line, so only the first row comes out.
        Assert.Equal(new[] { "\"a\";\"b\"" }, HtmlTableToCsvConverter.Convert("<table><tr><td>a</td><td>b</td></tr><tr></tr></table>", ";").ToList());
        // With no table in the HTML, the result is an empty sequence rather than an exception.
        Assert.Empty(HtmlTableToCsvConverter.Convert("<p>no table</p>", ";"));
    }

    [Fact]
    public void TableToCsvKeepsRowspansThatFollowOtherRowspansInTheirColumns()
    {
        // The second row's rowspan cell sits in column 2, after the first row's rowspan in column 1.
        var csv = HtmlTableToCsvConverter.Convert(
            "<table><tr><td rowspan=\"3\">a</td><td>b</td><td>c</td></tr>" +
            "<tr><td rowspan=\"2\">d</td><td>e</td></tr>" +
            "<tr><td>f</td></tr></table>", ";").ToList();

        // "a" fills column 0 in all three rows and "d" fills column 1 in rows 2 and 3, so "e" and
        // "f" are placed in column 2 and not in column 1.
        Assert.Equal(new[] { "\"a\";\"b\";\"c\"", "\"a\";\"d\";\"e\"", "\"a\";\"d\";\"f\"" }, csv);
    }

    // Windows key codes: A 65, D1 49, D5 53, NumPad7 103, Oemcomma 188, Space 32, Return 13, Left 37, Delete 46.
    [Fact]
    public void KeyCodesGiveTheCharactersOfTheFrenchLayout()
    {
        Assert.Equal('a', 65.ToChar());
        Assert.Equal('A', 65.ToChar(shiftPressed: true));
        // In the French layout, the digit row types '&' without Shift and '1' with it. The numeric
        // keypad key 103 gives '7' with no Shift.
        Assert.Equal('&', 49.ToChar());
        Assert.Equal('1', 49.ToChar(shiftPressed: true));
        Assert.Equal('7', 103.ToChar());
        // The comma key (188) gives '?' when Shift is held.
        Assert.Equal('?', 188.ToChar(shiftPressed: true));
    }

    [Fact]
    public void OnlyKeysThatTypeSomethingAreChars()
    {
        Assert.True(65.IsChar());
        Assert.True(32.IsChar());
        Assert.True(53.IsChar());
        // Return is white space, Delete and Left give '\0': none of them types a character.
        Assert.False(13.IsChar());
        Assert.False(46.IsChar());
        Assert.False(37.IsChar());

        // PageUp 33, PageDown 34, End 35, Home 36, Left 37, Down 40, Insert 45, Delete 46, F1 112, F11 122,
        // F12 123: no character either from ToChar, whose char the replay sends with the key.
        foreach (var keyCode in new[] { 33, 34, 35, 36, 37, 40, 45, 46, 112, 113, 122, 123 })
        {
            Assert.False(keyCode.IsChar(), "key code " + keyCode);
            // ToChar may still return some char for these keys, but it is never a letter, digit,
            // punctuation mark or symbol.
            Assert.False(char.IsLetterOrDigit(keyCode.ToChar()) || char.IsPunctuation(keyCode.ToChar()) || char.IsSymbol(keyCode.ToChar()), "key code " + keyCode);
        }
    }

    [Fact]
    public void SavedWpfCommandsLoadBackAsTheirBaseCommands()
    {
        var record = new Record();
        record.Commands.Add(new WpfImageCommand { Mode = ImageCommandKind.Click, Image = "a.png" });
        record.Commands.Add(new WpfImageExtractCommand { Mode = ImageCommandKind.Extract, Image = "b.png", ExtractType = ImageExtractType.TABLE });
        record.Commands.Add(new WpfDragDropCommand { Image1 = "c.png", Image2 = "d.png" });
        record.Commands.Add(new WpfLimitSearchAreaCommand { Image = "e.png" });
        record.Commands.Add(new WpfMouseMoveCommand { Image = "f.png", MoveMode = MoveModes.Up });
        // ToJsonFile returns the path it wrote. A random temporary name keeps test runs from
        // overwriting each other's files.
        var file = record.ToJsonFile(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json"));
        try
        {
            var loaded = new Record();
            loaded.FromJsonFile(file);

            // WpfImageCommand and WpfImageExtractCommand both load back as ImageCommand, and each
            // of the other Wpf commands loads as its own base type.
            Assert.Equal(new[] { typeof(ImageCommand), typeof(ImageCommand), typeof(DragDropCommand), typeof(LimitSearchAreaCommand), typeof(MouseMoveCommand) },
                loaded.Commands.Select(c => c.GetType()));
            // The Type string keeps the Wpf name, so a loaded command still records which kind was
            // saved.
            Assert.Equal(new[] { "WpfImage", "WpfImageExtract", "WpfDragDrop", "WpfLimitSearchArea", "WpfMouseMove" }, loaded.Commands.Select(c => c.Type));
            // Fields that belong to a subtype, such as the extract type and the move mode, survive
            // the round trip.
            Assert.Equal(ImageExtractType.TABLE, ((ImageCommand)loaded.Commands[1]).ExtractType);
            Assert.Equal(MoveModes.Up, ((MouseMoveCommand)loaded.Commands[4]).MoveMode);
        }
        finally
        {
            // Runs even when an assertion fails, so no temporary file is left behind.
            File.Delete(file);
        }
    }
}
