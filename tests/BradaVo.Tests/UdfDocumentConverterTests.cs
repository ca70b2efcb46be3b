/*
 * Checks that the converter turns a UDF into normalized text whether it arrives as a zip package,
 * bare XML or plain text, refuses missing or textless files, and writes text out as a DOCX package
 * or a printed PDF. Every test works under the folder held in the field, and strips carriage
 * returns before comparing.
 */
using System.IO.Compression;
using System.Xml.Linq;

namespace BradaVo.Tests;

public class UdfDocumentConverterTests
{
    private readonly string folder = TestFiles.Folder();

    [Fact]
    public void Read_ZipPackage_TakesTheContentEntryOverMetadata()
    {
        var path = TestFiles.Udf(folder, "a.udf",
            ("META-INF/manifest.xml", "<manifest><file>ignored manifest words here</file></manifest>"),
            ("content.xml", TestFiles.UdfXml("Davacı: Ayşe   Yılmaz", "Konu: alacak")));

        var document = UdfDocumentConverter.Read(path);

        Assert.Equal(path, document.SourcePath);
        // Runs of spaces collapse to one, paragraphs are separated by one blank line, and the
        // manifest's words must not appear.
        Assert.Equal(new[] { "Davacı: Ayşe Yılmaz", "", "Konu: alacak" }, document.Text.Replace("\r", "").Split('\n'));
    }

    [Fact]
    public void Read_LooseXmlAndPlainText()
    {
        var xml = Path.Combine(folder, "b.udf");
        File.WriteAllText(xml, TestFiles.UdfXml("Birinci", "İkinci"));
        var text = Path.Combine(folder, "c.udf");
        File.WriteAllText(text, "düz <metin> satırı\n\n\n\nson");

        Assert.Equal("Birinci\n\nİkinci", UdfDocumentConverter.Read(xml).Text.Replace("\r", ""));
        // Four line breaks in a row come back as one blank line, and angle brackets in plain text
        // stay literal.
        Assert.Equal("düz <metin> satırı\n\nson", UdfDocumentConverter.Read(text).Text.Replace("\r", ""));
    }

    [Fact]
    public void Read_RefusesMissingFilesAndFilesWithoutText()
    {
        var empty = TestFiles.Udf(folder, "empty.udf", ("content.xml", "<template><body><paragraph>  </paragraph></body></template>"));

        Assert.Throws<FileNotFoundException>(() => UdfDocumentConverter.Read(Path.Combine(folder, "none.udf")));
        // A paragraph of only spaces counts as no text, so the package is refused rather than read
        // as empty.
        var error = Assert.Throws<InvalidDataException>(() => UdfDocumentConverter.Read(empty));
        Assert.Contains("metin içeriği okunamadı", error.Message);
    }

    [Fact]
    public void SaveDocx_WritesEachLineAsAParagraph()
    {
        var target = Path.Combine(folder, "out", "a.docx");

        UdfDocumentConverter.SaveDocx(new UdfDocument("a.udf", "Başlık\n\nİçerik & <son>"), target);

        using var zip = ZipFile.OpenRead(target);
        Assert.NotNull(zip.GetEntry("[Content_Types].xml"));
        Assert.NotNull(zip.GetEntry("_rels/.rels"));
        using var part = zip.GetEntry("word/document.xml")!.Open();
        XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        // Each w:p is joined from its w:t runs, so the empty middle line must still yield a
        // paragraph and the ampersand and brackets must read back unchanged.
        var paragraphs = XDocument.Load(part).Descendants(w + "p").Select(p => string.Concat(p.Descendants(w + "t").Select(t => t.Value)));
        Assert.Equal(new[] { "Başlık", "", "İçerik & <son>" }, paragraphs);
    }

    [Fact]
    public void SavePdf_PrintsEveryPageThroughThePdfPrinter()
    {
        var target = Path.Combine(folder, "out", "a.pdf");
        // 120 lines of about 190 characters each force several pages, and the range checks that
        // pages break without fixing an exact count.
        var text = string.Join("\n", Enumerable.Range(1, 120).Select(i => $"Satır {i}: " + string.Concat(Enumerable.Repeat("uzun bir cümle ", 12))));

        UdfDocumentConverter.SavePdf(new UdfDocument("a.udf", text), target);

        // Mono writes what it prints to a file as PostScript, with a "%%Page:" line a page.
        var pages = File.ReadAllLines(target).Count(line => line.StartsWith("%%Page:"));
        Assert.InRange(pages, 3, 20);
    }
}
