using System.IO.Compression;
using System.Reflection;
using System.Text;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BradaVo.Tests;

/// <summary>
/// Makes the documents the tests read, and reaches into forms the way a user's eye would.
/// </summary>
internal static class TestFiles
{
    public static string Folder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "bradavo-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>A zipped UDF whose entries are given as name and text pairs.</summary>
    public static string Udf(string folder, string name, params (string Entry, string Text)[] entries)
    {
        var path = Path.Combine(folder, name);
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var (entry, text) in entries)
        {
            using var writer = new StreamWriter(zip.CreateEntry(entry).Open(), new UTF8Encoding(false));
            writer.Write(text);
        }
        return path;
    }

    public static string UdfXml(params string[] paragraphs) =>
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?><template><body>" + string.Concat(paragraphs.Select(p => "<paragraph>" + p + "</paragraph>")) + "</body></template>";

    /// <summary>A PDF of one line of text a page, with its cross-reference table.</summary>
    public static string Pdf(string folder, string name, int pages)
    {
        var objects = new List<string>
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            $"<< /Type /Pages /Kids [{string.Join(" ", Enumerable.Range(0, pages).Select(i => $"{4 + 2 * i} 0 R"))}] /Count {pages} >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
        };
        for (int i = 0; i < pages; i++)
        {
            var text = $"BT /F1 24 Tf 72 700 Td (Sayfa {i + 1}) Tj ET";
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
            objects.Add($"<< /Length {text.Length} >>\nstream\n{text}\nendstream");
        }
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Count; i++) { offsets.Add(pdf.Length); pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n"); }
        int xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        var path = Path.Combine(folder, name);
        File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        return path;
    }

    /// <summary>An uncompressed grey TIFF of the given number of pages, one IFD a page.</summary>
    public static string Tiff(string folder, string name, int pages)
    {
        const int width = 16, height = 8;
        var path = Path.Combine(folder, name);
        using var writer = new BinaryWriter(File.Create(path));
        void Tag(short tag, short type, int value)
        {
            writer.Write(tag); writer.Write(type); writer.Write(1);
            if (type == 3) { writer.Write((short)value); writer.Write((short)0); } else writer.Write(value);
        }
        writer.Write(Encoding.ASCII.GetBytes("II")); writer.Write((short)42); writer.Write(8);
        for (int page = 0; page < pages; page++)
        {
            int pixels = (int)writer.BaseStream.Position + 2 + 9 * 12 + 4;
            writer.Write((short)9);
            Tag(256, 3, width); Tag(257, 3, height); Tag(258, 3, 8); Tag(259, 3, 1); Tag(262, 3, 1);
            Tag(273, 4, pixels); Tag(277, 3, 1); Tag(278, 3, height); Tag(279, 4, width * height);
            writer.Write(page == pages - 1 ? 0 : pixels + width * height);
            writer.Write(Enumerable.Repeat((byte)(40 * page), width * height).ToArray());
        }
        return path;
    }

    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(owner)!;

    public static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c));

    /// <summary>
    /// Runs action while a timer closes each modal window that opens (message boxes, dialogs) as a
    /// user who cancels would; returns each one's caption and label texts.
    /// </summary>
    public static List<string> ClosingDialogs(Action action)
    {
        var seen = new List<string>();
        using var timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (_, _) =>
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
            {
                seen.Add(string.Join(" | ", All(form).OfType<Label>().Select(l => l.Text).Prepend(form.Text)));
                form.Close();
            }
        };
        timer.Start();
        action();
        timer.Stop();
        return seen;
    }
}
