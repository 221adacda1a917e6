namespace Welvidex.AIAssistant.Core.Services;

/// <summary>The kinds of text a file's bytes are read as, by extension.</summary>
public class TextExtractionService
{
    private static readonly HashSet<string> PlainText = new(StringComparer.OrdinalIgnoreCase)
    {
        ".txt", ".md", ".csv", ".json", ".xml", ".log", ".ini", ".yaml", ".yml", ".cs", ".py", ".js", ".sql", ".ifc"
    };

    /// <summary>The text of a file, or null for a kind it cannot read.</summary>
    public string? ExtractText(byte[] data, string extension)
    {
        if (data == null || data.Length == 0)
            return null;
        extension = extension ?? string.Empty;
        if (PlainText.Contains(extension))
            return Decode(data);
        if (extension.Equals(".html", StringComparison.OrdinalIgnoreCase) || extension.Equals(".htm", StringComparison.OrdinalIgnoreCase))
            return System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(Decode(data), "<[^>]+>", " "));
        if (extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
        {
            using var pdf = UglyToad.PdfPig.PdfDocument.Open(data);
            return string.Join("\n", pdf.GetPages().Select(page => page.Text));
        }
        string? part = extension.ToLowerInvariant() switch
        {
            ".docx" => "word/document.xml",
            ".pptx" => "ppt/slides/",
            ".xlsx" => "xl/sharedStrings.xml",
            _ => null
        };
        return part == null ? null : ExtractOfficeText(data, part);
    }

    private static string Decode(byte[] data)
    {
        using var reader = new StreamReader(new MemoryStream(data), System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        return reader.ReadToEnd();
    }

    /// <summary>The text nodes of the document's parts, one paragraph a line.</summary>
    private static string ExtractOfficeText(byte[] data, string part)
    {
        using var zip = new System.IO.Compression.ZipArchive(new MemoryStream(data));
        var text = new System.Text.StringBuilder();
        foreach (var entry in zip.Entries.Where(e => e.FullName.StartsWith(part, StringComparison.Ordinal) && e.FullName.EndsWith(".xml")))
        {
            var document = System.Xml.Linq.XDocument.Load(entry.Open());
            foreach (var paragraph in document.Descendants().Where(e => e.Name.LocalName is "p" or "si"))
                text.AppendLine(string.Concat(paragraph.Descendants().Where(e => e.Name.LocalName == "t").Select(e => e.Value)));
        }
        return text.ToString();
    }
}
