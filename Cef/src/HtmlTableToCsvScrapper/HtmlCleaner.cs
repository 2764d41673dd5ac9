namespace HtmlTableToCsvScrapper
{
    /// <summary>
    /// Undoes the escapes that a table's HTML carries when it comes back from the page's script
    /// as a string literal, so that it parses as plain HTML.
    /// </summary>
    static class HtmlCleaner
    {
        public static string RemoveEscapes(string html)
        {
            return html.Replace("\\r", string.Empty)
                .Replace("\\n", "\n")
                .Replace("\\t", "\t")
                .Replace("\\\"", "\"")
                .Replace("\\/", "/");
        }
    }
}
