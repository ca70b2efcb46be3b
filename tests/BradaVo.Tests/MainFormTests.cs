using System.Reflection;
using System.Runtime.InteropServices;

namespace BradaVo.Tests;

/// <summary>
/// The main window is created directly, as the start does once the licence gate lets it.
/// </summary>
public class MainFormTests
{
    private readonly string folder = TestFiles.Folder();

    private static string[] States(MainForm form) =>
        TestFiles.Field<DataGridView>(form, "grid").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["state"].Value).ToArray();

    private static string Stat(MainForm form, string name) => TestFiles.Field<Label>(form, name).Text;

    private static void Click(MainForm form, string text) =>
        TestFiles.All(form).OfType<Button>().First(b => b.Text == text).PerformClick();

    [Fact]
    public void Start_ListsEachExistingSupportedFileOnce()
    {
        var udf = TestFiles.Udf(folder, "a.udf", ("content.xml", TestFiles.UdfXml("Metin")));
        var pdf = TestFiles.Pdf(folder, "b.PDF", 1);
        var tiff = TestFiles.Tiff(folder, "c.tif", 1);
        var text = Path.Combine(folder, "d.txt");
        File.WriteAllText(text, "metin");

        using var form = new MainForm([udf, pdf, Path.Combine(folder, "yok.udf"), text, tiff, Path.Combine(folder, ".", "a.udf"), udf]);

        var grid = TestFiles.Field<DataGridView>(form, "grid");
        Assert.Equal(new[] { "a.udf", "b.PDF", "c.tif" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["name"].Value));
        Assert.Equal(new[] { "Hazır", "Hazır", "Hazır" }, States(form));
        Assert.Equal("3", Stat(form, "totalValue"));
        Assert.Equal("3", Stat(form, "readyValue"));
        Assert.Equal("0", Stat(form, "convertedValue"));
        var bytes = new[] { udf, pdf, tiff }.Sum(p => new FileInfo(p).Length);
        Assert.Equal(bytes < 1024 ? $"{bytes} B" : $"{bytes / 1024.0:0.#} KB", Stat(form, "totalSize"));
    }

    [Fact]
    public void Convert_WritesUniquePdfsAndMarksEachRow()
    {
        var output = Path.Combine(folder, "çıktı");
        Directory.CreateDirectory(output);
        File.WriteAllText(Path.Combine(output, "dilekce.pdf"), "önceki");
        var good = TestFiles.Udf(folder, "dilekce.udf", ("content.xml", TestFiles.UdfXml("Davacı", "Konu")));
        var bad = TestFiles.Udf(folder, "bos.udf", ("content.xml", "<template/>"));
        var pdf = TestFiles.Pdf(folder, "ek.pdf", 1);
        using var form = new MainForm([good, bad, pdf]);
        typeof(MainForm).GetField("outputFolder", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(form, output);
        form.Show();

        var dialogs = TestFiles.ClosingDialogs(() => Click(form, "PDF'ye Çevir"));

        Assert.Equal("önceki", File.ReadAllText(Path.Combine(output, "dilekce.pdf")));
        Assert.True(new FileInfo(Path.Combine(output, "dilekce (2).pdf")).Length > 0);
        Assert.Equal(new[] { "PDF Oluşturuldu", "Hata", "Hazır" }, States(form));
        Assert.Equal("1", Stat(form, "convertedValue"));
        Assert.Equal("1", Stat(form, "errorValue"));
        Assert.Equal("1/2 UDF tamamlandı", Stat(form, "status"));
        var history = TestFiles.Field<List<string>>(form, "history");
        Assert.Equal(2, history.Count);
        Assert.Contains("HATA • bos.udf", history[0]);
        Assert.EndsWith("dilekce.udf → " + Path.Combine(output, "dilekce (2).pdf"), history[1]);
        Assert.Equal(new[] { "BradaVo" }, dialogs);
    }

    [Fact]
    public void Convert_IgnoresClicksThatWouldRestartOrClearTheRunningConversion()
    {
        var output = Path.Combine(folder, "çıktı");
        using var form = new MainForm([TestFiles.Udf(folder, "a.udf", ("content.xml", TestFiles.UdfXml("Bir"))), TestFiles.Udf(folder, "b.udf", ("content.xml", TestFiles.UdfXml("İki")))]);
        typeof(MainForm).GetField("outputFolder", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(form, output);
        form.Show();
        // Runs inside the conversion's first DoEvents, as a user's clicks would.
        form.BeginInvoke(new Action(() => { Click(form, "PDF'ye Çevir"); Click(form, "Listeyi Temizle"); }));

        var dialogs = TestFiles.ClosingDialogs(() => Click(form, "PDF'ye Çevir"));

        Assert.Equal(new[] { "PDF Oluşturuldu", "PDF Oluşturuldu" }, States(form));
        Assert.Equal(new[] { "a.pdf", "b.pdf" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n));
        Assert.Equal(new[] { "BradaVo" }, dialogs);
    }

    [DllImport("libc")] private static extern int chmod(string path, int mode);
    [DllImport("libc")] private static extern int setfsuid(int uid);

    [Fact]
    public void DroppedFolder_AddsTheFilesBelowItAndPassesOverAnUnreadableSubfolder()
    {
        TestFiles.Udf(Directory.CreateDirectory(Path.Combine(folder, "alt")).FullName, "a.udf", ("content.xml", TestFiles.UdfXml("Metin")));
        File.WriteAllText(Path.Combine(folder, "not.txt"), "metin");
        var locked = Directory.CreateDirectory(Path.Combine(folder, "kilitli")).FullName;
        TestFiles.Tiff(locked, "gizli.tif", 1);
        chmod(locked, 0);
        using var form = new MainForm([]);
        var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { folder }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);

        // Root reads any folder; as another filesystem user the permission bits hold.
        setfsuid(65534);
        try { typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(form, [drop]); }
        finally { setfsuid(0); chmod(locked, 0b111_101_101); }

        Assert.Equal(new[] { "a.udf" }, TestFiles.Field<DataGridView>(form, "grid").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["name"].Value));
    }

    [Fact]
    public void OpenSelected_ShowsOneViewerAndMarksTheRowsOpened()
    {
        var udf = TestFiles.Udf(folder, "a.udf", ("content.xml", TestFiles.UdfXml("Metin")));
        var tiff = TestFiles.Tiff(folder, "c.tif", 2);
        using var form = new MainForm([udf, tiff]);
        form.Show();

        var dialogs = TestFiles.ClosingDialogs(() => Click(form, "▶  Toplu Aç"));

        var viewer = Assert.Single(dialogs);
        Assert.Contains("Belge Görüntüleyici", viewer);
        Assert.Equal(new[] { "Açıldı", "Açıldı" }, States(form));
    }

    [Fact]
    public void HeaderLink_OpensTheAddressInTheBrowser()
    {
        // The browser's stand-in (stubs/xdg-open) records each address it is given in this file.
        var log = Path.Combine(folder, "browser.log");
        Environment.SetEnvironmentVariable("BRADAVO_BROWSER_LOG", log);
        using var form = new MainForm([]);
        form.Show();

        Click(form, "Yardım");

        for (int i = 0; i < 50 && !File.Exists(log); i++) Thread.Sleep(100);
        Assert.Equal(new[] { "https://docdesk.example/iletisim" }, File.ReadAllLines(log));
    }
}
