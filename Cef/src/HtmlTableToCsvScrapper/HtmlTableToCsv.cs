/*
 * Turns an HTML fragment into CSV lines, one per table row, with each cell's trimmed text wrapped
 * in double quotes. Convert walks every tr in document order and expands colspan with empty cells.
 * It carries rowspan values into later rows through a list of RowSpan entries whose counts drop by
 * one per row. It then pads rows to the widest row and drops empty rows and an all-empty first
 * column.
 */
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;

namespace HtmlTableToCsvScrapper
{
    /// <summary>
    /// A cell value still to be repeated: Index is the column it occupies, and Count is the number
    /// of rows, its own included, that have not yet been finished.
    /// </summary>
    class RowSpan
    {
        public string Value { get; set; }
        public int Index { get; set; }
        public int Count { get; set; }

        public RowSpan(string value, int index, int count)
        {
            Value = value;
            Index = index;
            Count = count;
        }
    }

    public static class HtmlTableToCsvConverter
    {
        public static IEnumerable<string> Convert(string htmlTable, string csvSeparator)
        {
            var cleanIt = HtmlCleaner.RemoveEscapes(htmlTable);

            var cellTags = new List<string>() {"td", "th"};
            var htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(cleanIt);

            var rows = new List<List<string>>();
            var currCells = new List<string>();

            var allTrs = htmlDocument.DocumentNode.Descendants("tr");
            // The widest row, counting only direct td/th children. Shorter rows are padded up to
            // this width. A row without direct cells counts as 0, and no rows at all give 0.
            var columnCountMax = allTrs.Max(tr => tr.SelectNodes("td|th")?.Count) ?? 0;
            var rowspanned = new List<RowSpan>();

            foreach (var tr in allTrs)
            {
                // These are descendants, not direct children, so cells of a table nested inside a
                // row are added to that row as well.
                var descs = tr.Descendants();
                foreach (var desc in descs)
                {
                    if (cellTags.Contains(desc.Name))
                    {
                        var ind = currCells.Count;
                        // While a rowspan from an earlier row owns this column, its value is
                        // inserted before the current cell. This moves the current cell right,
                        // past every column in a row that such rowspans own.
                        var curr = rowspanned.FirstOrDefault(rs => rs.Index == ind);

                        while (curr != null)
                        {
                            currCells.Add(curr.Value);
                            ind = currCells.Count;
                            curr = rowspanned.FirstOrDefault(rs => rs.Index == ind);
                        }

                        var val = string.Format("\"{0}\"", desc.InnerText.Trim());
                        currCells.Add(val);

                        var attrColspan = desc.Attributes["colspan"];
                        if (attrColspan != null)
                        {
                            int num;
                            // A colspan that fails to parse gives 0, so rest is negative and
                            // nothing is added; colspan=3 adds two empty cells after the value.
                            int.TryParse(attrColspan.Value, out num);

                            var rest = num - 1;

                            for (var i = 0; i < rest; i++)
                                currCells.Add("\"\"");
                        }


                        var attrRowspan = desc.Attributes["rowspan"];
                        if (attrRowspan != null)
                        {
                            int num;
                            int.TryParse(attrRowspan.Value, out num);

                            // The span is keyed by the cell's own column ind. For example, row 1
                            // "<td rowspan=2>A</td><td>B</td>" and row 2 "<td>C</td>" give "A","B"
                            // and then "A","C". At the end of row 1 the count drops from 2 to 1,
                            // the entry fills column 0 of row 2, and it is removed after that row.
                            rowspanned.Add(new RowSpan(val, ind, num));
                        }
                    }
                }

                // Columns past the last cell are filled from a rowspan owning that column if there
                // is one, otherwise with an empty quoted cell.
                if (columnCountMax > currCells.Count)
                {
                    for (var i = currCells.Count; i < columnCountMax; i++)
                    {
                        var found = rowspanned.FirstOrDefault(rs => rs.Index == i);

                        if (found != null)
                            currCells.Add(found.Value);
                        else
                            currCells.Add("\"\"");
                    }
                }

                // The decrement runs after every row, including the row that added the span.
                rowspanned.ForEach(rs => rs.Count--);
                rowspanned.RemoveAll(rs => rs.Count == 0);

                rows.Add(currCells);
                currCells = new List<string>();
            }

            rows.RemoveAll(l => l.Count == 0);
            rows.RemoveAll(l => l.All(c => c == "\"\""));

            // The first column is dropped only if every remaining row starts with an empty cell.
            // With no rows left, All is true and ForEach does nothing, and First cannot throw
            // because empty rows were removed above.
            if (rows.All(l => l.First() == "\"\""))
                rows.ForEach(l => l.RemoveAt(0));

            // Each row becomes one line with csvSeparator between cells; no header line is added.
            return rows.Select(l => string.Join(csvSeparator, l));
        }
    }
}
