/*
 * The modal viewer that MainForm opens for the chosen rows. The file names are listed on the left
 * and the chosen one is shown beside them: a UDF as its read-only text from UdfDocumentConverter, a
 * PDF as its pages rendered by PDFium (Docnet.Core), a TIFF as its page frames. A file that can't
 * be read shows the exception's message in place of its content, and the others stay viewable.
 */
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Models;

namespace BradaVo;

internal sealed class DocumentViewerForm : Form
{
    private static readonly Color Navy = Color.FromArgb(31, 49, 78);
    private static readonly Color Canvas = Color.FromArgb(243, 247, 250);

    private readonly string[] paths;
    private readonly ListBox files = new();
    private readonly Label title = new();
    private readonly Panel view = new();

    public DocumentViewerForm(string[] paths)
    {
        Program.ApplyAppIcon(this);
        this.paths = paths;
        Text = "BradaVo - Belge Görüntüleyici"; Size = new Size(1100, 760); StartPosition = FormStartPosition.CenterParent; BackColor = Canvas; Font = new Font("Segoe UI", 9.5F); ForeColor = Navy;
        files.Dock = DockStyle.Left; files.Width = 240; files.BorderStyle = BorderStyle.None; files.IntegralHeight = false; files.ItemHeight = 24;
        files.Items.AddRange(paths.Select(p => Path.GetFileName(p)).ToArray());
        title.Dock = DockStyle.Top; title.Height = 44; title.Padding = new Padding(14, 0, 0, 0); title.TextAlign = ContentAlignment.MiddleLeft; title.Font = new Font("Segoe UI Semibold", 12F);
        view.Dock = DockStyle.Fill; view.BackColor = Color.FromArgb(226, 232, 240);
        Controls.Add(view);
        Controls.Add(title);
        Controls.Add(files);
        files.SelectedIndexChanged += (_, _) => ShowDocument(files.SelectedIndex);
        if (paths.Length > 0) files.SelectedIndex = 0;
        ActiveControl = files;
        FormClosed += (_, _) => ClearView();
    }

    private void ShowDocument(int index)
    {
        ClearView();
        if (index < 0) return;
        var path = paths[index];
        title.Text = Path.GetFileName(path);
        try
        {
            var ext = Path.GetExtension(path);
            if (ext.Equals(".pdf", StringComparison.OrdinalIgnoreCase)) ShowPages(RenderPdf(path));
            else if (ext.Equals(".tif", StringComparison.OrdinalIgnoreCase) || ext.Equals(".tiff", StringComparison.OrdinalIgnoreCase)) ShowPages(ReadTiff(path));
            else view.Controls.Add(new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, BackColor = Color.White, BorderStyle = BorderStyle.None, Font = new Font("Segoe UI", 11F), Text = UdfDocumentConverter.Read(path).Text });
        }
        catch (Exception ex)
        {
            view.Controls.Add(new Label { Dock = DockStyle.Fill, Text = ex.Message, TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.FromArgb(210, 45, 45) });
        }
    }

    /// <summary>
    /// Stacks the pages top to bottom in a scrolling strip and adds their count to the title.
    /// </summary>
    private void ShowPages(List<Bitmap> pages)
    {
        var strip = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(12) };
        foreach (var page in pages) strip.Controls.Add(new PictureBox { Image = page, SizeMode = PictureBoxSizeMode.AutoSize, BackColor = Color.White, Margin = new Padding(0, 0, 0, 12) });
        view.Controls.Add(strip);
        title.Text += $"  •  {pages.Count} sayfa";
    }

    /// <summary>
    /// PDFium renders each page at one and a half times its size into BGRA bytes, which fill a
    /// 32-bit bitmap of the same layout.
    /// </summary>
    private static List<Bitmap> RenderPdf(string path)
    {
        var pages = new List<Bitmap>();
        using var reader = DocLib.Instance.GetDocReader(path, new PageDimensions(1.5));
        for (int i = 0; i < reader.GetPageCount(); i++)
        {
            using var page = reader.GetPageReader(i);
            int width = page.GetPageWidth(), height = page.GetPageHeight();
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(page.GetImage(), 0, data.Scan0, width * height * 4);
            bitmap.UnlockBits(data);
            pages.Add(bitmap);
        }
        return pages;
    }

    private static List<Bitmap> ReadTiff(string path)
    {
        using var image = Image.FromFile(path);
        var pages = new List<Bitmap>();
        for (int i = 0; i < image.GetFrameCount(FrameDimension.Page); i++)
        {
            image.SelectActiveFrame(FrameDimension.Page, i);
            pages.Add(new Bitmap(image));
        }
        return pages;
    }

    /// <summary>
    /// Disposes the shown document's controls and page images before another one is shown.
    /// </summary>
    private void ClearView()
    {
        foreach (var box in view.Controls.OfType<FlowLayoutPanel>().SelectMany(strip => strip.Controls.OfType<PictureBox>())) box.Image?.Dispose();
        while (view.Controls.Count > 0) view.Controls[0].Dispose();
    }
}
