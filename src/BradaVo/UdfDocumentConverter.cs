/*
 * Reads a UDF file into plain text and writes that text out as a Word package or a printed PDF.
 * Read checks the size, picks the zip path or the single-file path, and runs the markup walk.
 * Either way the raw text passes through CleanText, and the result becomes a UdfDocument. SaveDocx
 * builds a minimal three-part Open XML package by hand. SavePdf drives the Windows PDF printer
 * with a PrintPage handler whose paragraph index and line queue persist across pages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BradaVo;

public static class UdfDocumentConverter
{
    /// <summary>
    /// Matched against an element's local name, ignoring case, so a namespace prefix on the tag
    /// never stops it from starting a new line.
    /// </summary>
    private static readonly HashSet<string> BlockTags = new(StringComparer.OrdinalIgnoreCase)
    {
        "p", "para", "paragraph", "paragraf", "div", "section", "body", "li", "tr", "row", "title", "header"
    };

    public static UdfDocument Read(string path)
    {
        if (!File.Exists(path)) throw new FileNotFoundException("UDF dosyası bulunamadı.", path);
        var info = new FileInfo(path);
        // The size is checked before any bytes are read, so a file over the cap is never opened.
        if (info.Length > 200L * 1024 * 1024) throw new InvalidDataException("UDF dosyası 200 MB sınırını aşıyor.");
        using var raw = File.OpenRead(path);
        var header = new byte[4];
        raw.Read(header, 0, header.Length);
        // Both readers must see the stream from its first byte, so the header peek is undone here.
        raw.Position = 0;
        // Zip archives begin with the bytes 'P','K', so any file starting that way is treated as a
        // package and everything else as a single markup or text file.
        string content = header[0] == 'P' && header[1] == 'K' ? ReadPackage(raw) : ReadLooseFile(raw);
        content = CleanText(content);
        // Whitespace-only output after cleaning is rejected here rather than producing an empty
        // document.
        if (string.IsNullOrWhiteSpace(content)) throw new InvalidDataException("Belgenin metin içeriği okunamadı. Dosya şifreli, imzalı veya desteklenmeyen bir UDF sürümünde olabilir.");
        return new UdfDocument(path, content);
    }

    private static string ReadPackage(Stream stream)
    {
        using var zip = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true);
        // The total uses each entry's declared uncompressed length, so the cap is applied before
        // any entry is inflated.
        long unpacked = zip.Entries.Sum(e => e.Length);
        if (unpacked > 300L * 1024 * 1024) throw new InvalidDataException("UDF paketinin açılmış boyutu güvenlik sınırını aşıyor.");
        // Candidates are entries of 1 byte to 30 MB named *.xml, *.html, *.htm or exactly
        // "content". Higher EntryPriority comes first, and larger entries win ties.
        var candidates = zip.Entries
            .Where(e => e.Length > 0 && e.Length <= 30L * 1024 * 1024 && (e.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) || e.Name.EndsWith(".html", StringComparison.OrdinalIgnoreCase) || e.Name.EndsWith(".htm", StringComparison.OrdinalIgnoreCase) || e.Name.Equals("content", StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(e => EntryPriority(e.FullName)).ThenByDescending(e => e.Length).ToArray();
        string best = string.Empty;
        foreach (var entry in candidates)
        {
            try
            {
                using var part = entry.Open();
                using var mem = new MemoryStream();
                part.CopyTo(mem);
                mem.Position = 0;
                string value = ExtractMarkup(mem);
                // Keeps whichever parsed entry scores highest, not simply the first one parsed.
                if (Score(value) > Score(best)) best = value;
                // Because candidates are sorted by priority, the first content-like entry
                // (priority 100 or more) that yields over 20 characters ends the scan.
                // Lower-priority entries are read only if no such entry yields enough text.
                if (EntryPriority(entry.FullName) >= 100 && value.Length > 20) break;
            }
            catch (XmlException)
            {
                // An entry that is not well-formed XML, or that has a DTD, is skipped. Any other
                // exception still propagates out of Read.
                continue;
            }
        }
        return best;
    }

    /// <summary>
    /// Checks run in order, so the first match wins. "word/document.xml" gives 110, "Content.XML"
    /// gives 120 after lowercasing, and "META-INF/manifest.xml" gives 0. A path containing both
    /// "content" and "style" gives 100, because the content test comes first.
    /// </summary>
    private static int EntryPriority(string name)
    {
        name = name.Replace('\\', '/').ToLowerInvariant();
        if (name.EndsWith("content.xml")) return 120;
        if (name.EndsWith("document.xml")) return 110;
        if (name.Contains("content")) return 100;
        if (name.Contains("document")) return 90;
        if (name.Contains("meta") || name.Contains("style") || name.Contains("manifest") || name.Contains("signature")) return 0;
        return 40;
    }

    private static string ReadLooseFile(Stream stream)
    {
        // Buffered in memory so the stream can be rewound for the plain-text fallback after a
        // failed XML parse.
        using var mem = new MemoryStream();
        stream.CopyTo(mem);
        mem.Position = 0;
        try { return ExtractMarkup(mem); }
        catch (XmlException)
        {
            mem.Position = 0;
            // The fallback returns the bytes as text, taking the encoding from a byte-order mark
            // if one is present and using UTF-8 otherwise. No markup is stripped.
            using var reader = new StreamReader(mem, Encoding.UTF8, true);
            return reader.ReadToEnd();
        }
    }

    private static string ExtractMarkup(Stream stream)
    {
        // A DOCTYPE, or more characters than the limit, makes the reader throw XmlException.
        // Callers treat that as "not usable XML", not as a fatal error.
        var settings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null,
            MaxCharactersInDocument = 30_000_000
        };
        using var xml = XmlReader.Create(stream, settings);
        // Whitespace-only text nodes are kept so that words split across adjacent elements stay
        // separated.
        var document = XDocument.Load(xml, LoadOptions.PreserveWhitespace);
        var sb = new StringBuilder();
        if (document.Root is not null) AppendNode(document.Root, sb);
        return sb.ToString();
    }

    /// <summary>
    /// Builds the text depth-first. Text and CDATA nodes are copied, while comments and processing
    /// instructions add nothing. For &lt;p&gt;a&lt;/p&gt;&lt;p&gt;b&lt;/p&gt; the output is "a", a
    /// newline, a second newline, "b" and a newline; CleanText later folds the double newline into
    /// one blank line.
    /// </summary>
    private static void AppendNode(XNode node, StringBuilder output)
    {
        if (node is XText text) { output.Append(text.Value); return; }
        if (node is not XElement element) return;
        string tag = element.Name.LocalName;
        if (BlockTags.Contains(tag) && output.Length > 0) output.AppendLine();
        // br and tab are written as markers and their children are not visited.
        if (tag.Equals("br", StringComparison.OrdinalIgnoreCase)) output.AppendLine();
        else if (tag.Equals("tab", StringComparison.OrdinalIgnoreCase)) output.Append('\t');
        else foreach (var child in element.Nodes()) AppendNode(child, output);
        if (BlockTags.Contains(tag)) output.AppendLine();
    }

    /// <summary>
    /// Favours text with many letters and line breaks. For "ab\ncd" the score is 4 letters plus
    /// 1×4, which gives 8.
    /// </summary>
    private static int Score(string text) => text.Count(char.IsLetterOrDigit) + text.Count(c => c == '\n') * 4;

    private static string CleanText(string value)
    {
        value = value.Replace("\r\n", "\n").Replace('\r', '\n').Replace('\u00A0', ' ');
        // Splitting on null breaks on any whitespace, so runs of spaces and tabs inside a line
        // become single spaces.
        var lines = value.Split('\n').Select(line => string.Join(" ", line.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries)).Trim());
        var sb = new StringBuilder();
        bool blank = false;
        foreach (var line in lines)
        {
            // Runs of empty lines collapse into one blank line, and blank lines before the first
            // text line are dropped.
            if (line.Length == 0) { if (!blank && sb.Length > 0) sb.AppendLine(); blank = true; }
            else { sb.AppendLine(line); blank = false; }
        }
        return sb.ToString().Trim();
    }

    public static void SaveDocx(UdfDocument document, string outputPath)
    {
        // Creates the output folder if needed; File.Create then replaces any existing file.
        Directory.CreateDirectory(Path.GetDirectoryName(outputPath)!);
        using var stream = File.Create(outputPath);
        using var archive = new ZipArchive(stream, ZipArchiveMode.Create);
        // The content-types part maps .rels and .xml defaults and marks /word/document.xml as the
        // main document. The root relationship below must target that same path.
        WriteEntry(archive, "[Content_Types].xml", w =>
        {
            w.WriteStartDocument();
            w.WriteStartElement("Types", "http://schemas.openxmlformats.org/package/2006/content-types");
            w.WriteStartElement("Default"); w.WriteAttributeString("Extension", "rels"); w.WriteAttributeString("ContentType", "application/vnd.openxmlformats-package.relationships+xml"); w.WriteEndElement();
            w.WriteStartElement("Default"); w.WriteAttributeString("Extension", "xml"); w.WriteAttributeString("ContentType", "application/xml"); w.WriteEndElement();
            w.WriteStartElement("Override"); w.WriteAttributeString("PartName", "/word/document.xml"); w.WriteAttributeString("ContentType", "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"); w.WriteEndElement();
            w.WriteEndElement();
        });
        WriteEntry(archive, "_rels/.rels", w =>
        {
            w.WriteStartDocument();
            w.WriteStartElement("Relationships", "http://schemas.openxmlformats.org/package/2006/relationships");
            w.WriteStartElement("Relationship"); w.WriteAttributeString("Id", "rId1"); w.WriteAttributeString("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument"); w.WriteAttributeString("Target", "word/document.xml"); w.WriteEndElement();
            w.WriteEndElement();
        });
        WriteEntry(archive, "word/document.xml", w => WriteDocumentXml(w, document));
    }

    /// <summary>
    /// Each line of the text becomes its own paragraph with one run, so empty lines produce empty
    /// paragraphs and blank lines are kept.
    /// </summary>
    private static void WriteDocumentXml(XmlWriter w, UdfDocument document)
    {
        const string ns = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        w.WriteStartDocument();
        w.WriteStartElement("w", "document", ns);
        w.WriteStartElement("w", "body", ns);
        foreach (var paragraph in document.Text.Replace("\r", string.Empty).Split('\n'))
        {
            w.WriteStartElement("w", "p", ns);
            w.WriteStartElement("w", "pPr", ns); w.WriteStartElement("w", "spacing", ns); w.WriteAttributeString("w", "after", ns, "120"); w.WriteEndElement(); w.WriteEndElement();
            w.WriteStartElement("w", "r", ns);
            w.WriteStartElement("w", "rPr", ns); w.WriteStartElement("w", "rFonts", ns); w.WriteAttributeString("w", "ascii", ns, "Arial"); w.WriteAttributeString("w", "hAnsi", ns, "Arial"); w.WriteEndElement(); w.WriteStartElement("w", "sz", ns); w.WriteAttributeString("w", "val", ns, "22"); w.WriteEndElement(); w.WriteEndElement();
            // xml:space="preserve" keeps leading and trailing spaces in the run text.
            w.WriteStartElement("w", "t", ns); w.WriteAttributeString("xml", "space", null!, "preserve"); w.WriteString(paragraph); w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndElement();
        }
        // Page size and margins are set on a section placed as the last child of the body.
        w.WriteStartElement("w", "sectPr", ns);
        w.WriteStartElement("w", "pgSz", ns); w.WriteAttributeString("w", "w", ns, "11906"); w.WriteAttributeString("w", "h", ns, "16838"); w.WriteEndElement();
        w.WriteStartElement("w", "pgMar", ns); w.WriteAttributeString("w", "top", ns, "1134"); w.WriteAttributeString("w", "right", ns, "1134"); w.WriteAttributeString("w", "bottom", ns, "1134"); w.WriteAttributeString("w", "left", ns, "1134"); w.WriteEndElement();
        w.WriteEndElement();
        w.WriteEndElement();
        w.WriteEndElement();
    }

    private static void WriteEntry(ZipArchive zip, string name, Action<XmlWriter> write)
    {
        // The XmlWriter is disposed before the entry stream because it is declared later. This
        // flushes its buffer into the entry before the entry closes; CloseOutput=false leaves
        // closing the stream to this using.
        using var entry = zip.CreateEntry(name, CompressionLevel.Optimal).Open();
        using var xml = XmlWriter.Create(entry, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = false, CloseOutput = false });
        write(xml);
    }

    public static void SavePdf(UdfDocument document, string outputPath)
    {
        // Printing to a file requires this exact printer name, so a missing printer is reported
        // before anything is written.
        if (!PrinterSettings.InstalledPrinters.Cast<string>().Any(p => p.Equals("Microsoft Print to PDF", StringComparison.OrdinalIgnoreCase)))
            throw new InvalidOperationException("Windows 'Microsoft Print to PDF' özelliği kurulu değil.");
        Directory.CreateDirectory(Path.GetDirectoryName(outputPath)!);
        using var print = new PrintDocument();
        print.DocumentName = Path.GetFileNameWithoutExtension(document.SourcePath);
        // Sends pages without the progress dialog that the default print controller shows.
        print.PrintController = new StandardPrintController();
        print.PrinterSettings.PrinterName = "Microsoft Print to PDF";
        print.PrinterSettings.PrintToFile = true;
        print.PrinterSettings.PrintFileName = outputPath;
        // Margins are given in hundredths of an inch.
        print.DefaultPageSettings.Margins = new Margins(70, 70, 70, 70);
        var paragraphs = document.Text.Replace("\r", string.Empty).Split('\n');
        // These two variables belong to the handler below and persist across its calls. A
        // paragraph that does not fit on a page leaves its remaining wrapped lines in the queue
        // for the next page.
        int paragraphIndex = 0;
        var currentLines = new Queue<string>();
        print.PrintPage += (_, e) =>
        {
            var graphics = e.Graphics ?? throw new InvalidOperationException("PDF sayfası çizilemedi.");
            using var font = new Font("Arial", 11);
            using var brush = new SolidBrush(Color.Black);
            float y = e.MarginBounds.Top;
            float lineHeight = font.GetHeight(graphics) * 1.28f;
            // Draws lines until the next one would cross the bottom margin, wrapping a paragraph
            // only when the queue runs dry.
            while (y + lineHeight <= e.MarginBounds.Bottom)
            {
                if (currentLines.Count == 0)
                {
                    if (paragraphIndex >= paragraphs.Length) break;
                    foreach (var line in Wrap(paragraphs[paragraphIndex++], graphics, font, e.MarginBounds.Width)) currentLines.Enqueue(line);
                }
                graphics.DrawString(currentLines.Dequeue(), font, brush, e.MarginBounds.Left, y);
                y += lineHeight;
            }
            // More pages are requested while any wrapped line or unread paragraph remains.
            e.HasMorePages = currentLines.Count > 0 || paragraphIndex < paragraphs.Length;
        };
        print.Print();
        // The file is checked after printing, so a print that produced nothing is reported as an
        // error.
        if (!File.Exists(outputPath) || new FileInfo(outputPath).Length == 0) throw new IOException("PDF dosyası oluşturulamadı.");
    }

    /// <summary>
    /// Greedy word wrap: a word moves to a new line only when adding it would exceed the width.
    /// With "aa bb" measuring 120 against a width of 100, the result is "aa" and "bb". A single
    /// word wider than the width stays on one line.
    /// </summary>
    private static IEnumerable<string> Wrap(string paragraph, Graphics graphics, Font font, int width)
    {
        // An empty paragraph returns one space so it still takes up a line on the page.
        if (string.IsNullOrWhiteSpace(paragraph)) return new[] { " " };
        var lines = new List<string>();
        var current = new StringBuilder();
        foreach (var word in paragraph.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            var probe = current.Length == 0 ? word : current + " " + word;
            if (current.Length > 0 && graphics.MeasureString(probe, font).Width > width) { lines.Add(current.ToString()); current.Clear(); }
            if (current.Length > 0) current.Append(' ');
            current.Append(word);
        }
        if (current.Length > 0) lines.Add(current.ToString());
        return lines;
    }
}
