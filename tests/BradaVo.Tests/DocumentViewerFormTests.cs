namespace BradaVo.Tests;

public class DocumentViewerFormTests
{
    private readonly string folder = TestFiles.Folder();

    /// <summary>Chooses the file at index in the viewer's list and returns what is shown for it.</summary>
    private static (string Title, Control[] Shown) Choose(DocumentViewerForm viewer, int index)
    {
        TestFiles.All(viewer).OfType<ListBox>().Single().SelectedIndex = index;
        var title = TestFiles.Field<Label>(viewer, "title").Text;
        return (title, TestFiles.All(TestFiles.Field<Panel>(viewer, "view")).ToArray());
    }

    [Fact]
    public void Viewer_ShowsUdfTextAndThePagesOfPdfAndTiff()
    {
        var udf = TestFiles.Udf(folder, "a.udf", ("content.xml", TestFiles.UdfXml("Dilekçe metni")));
        var pdf = TestFiles.Pdf(folder, "b.pdf", 2);
        var tiff = TestFiles.Tiff(folder, "c.tiff", 3);
        using var viewer = new DocumentViewerForm([udf, pdf, tiff]);

        var first = TestFiles.All(TestFiles.Field<Panel>(viewer, "view")).OfType<TextBox>().Single();
        Assert.Equal("Dilekçe metni", first.Text);
        Assert.True(first.ReadOnly);
        var (pdfTitle, pdfShown) = Choose(viewer, 1);
        Assert.Equal("b.pdf  •  2 sayfa", pdfTitle);
        var pages = pdfShown.OfType<PictureBox>().Select(p => (Bitmap)p.Image).ToArray();
        Assert.Equal(2, pages.Length);
        Assert.True(pages[0].Width > 612 && pages[0].Height > 792);
        var (tiffTitle, tiffShown) = Choose(viewer, 2);
        Assert.Equal("c.tiff  •  3 sayfa", tiffTitle);
        Assert.Equal(3, tiffShown.OfType<PictureBox>().Count());
    }

    [Fact]
    public void Viewer_ShowsTheErrorOfAFileThatCannotBeRead()
    {
        var broken = Path.Combine(folder, "bozuk.pdf");
        File.WriteAllText(broken, "PDF değil");
        var tiff = TestFiles.Tiff(folder, "c.tif", 1);
        using var viewer = new DocumentViewerForm([broken, tiff]);

        var (_, shown) = Choose(viewer, 0);
        Assert.False(string.IsNullOrWhiteSpace(Assert.Single(shown.OfType<Label>()).Text));
        Assert.Empty(shown.OfType<PictureBox>());
        Assert.Single(Choose(viewer, 1).Shown.OfType<PictureBox>());
    }
}
