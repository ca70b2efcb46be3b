/*
 * Builds the main window and keeps a list of DocumentRow records that mirrors the grid row for
 * row, with each grid row's Tag pointing at its record. Files arrive from the constructor
 * argument, the file and folder dialogs, or drag-and-drop. All of them pass through AddPaths,
 * which filters and deduplicates them; after every change RefreshStats recounts the stat cards
 * from the records. Opening sends paths to a modal viewer, and converting runs the UDF rows one
 * after another on the UI thread, writing uniquely named files into outputFolder and adding
 * history lines. Two timers drive the licence side: a one-second countdown and a periodic online
 * check. A denial disables the window and closes it unless a dialog succeeds and a second online
 * check passes.
 */
using System.Diagnostics;

namespace BradaVo;

/// <summary>
/// A single instance owns every control it creates; the builder methods fill shared fields that
/// later methods update in place.
/// </summary>
internal sealed class MainForm : Form
{
    /// <summary>
    /// Palette reused by the builders, so one change here restyles the header, sidebar, cards and
    /// grid text together.
    /// </summary>
    private static readonly Color Navy = Color.FromArgb(31, 49, 78);
    private static readonly Color Cyan = Color.FromArgb(8, 160, 188);
    private static readonly Color Blue = Color.FromArgb(20, 121, 215);
    private static readonly Color Canvas = Color.FromArgb(243, 247, 250);

    /// <summary>
    /// Record for one listed file. State is its only mutable member and holds the status string
    /// that RefreshStats and the grid's CellFormatting compare against. Size is preformatted text
    /// for display, and Bytes keeps the raw length so totals can be summed.
    /// </summary>
    private sealed class DocumentRow
    {
        public DocumentRow(string path, string name, string size, long bytes, string state, DateTime date)
        {
            Path = path;
            Name = name;
            Size = size;
            Bytes = bytes;
            State = state;
            Date = date;
        }

        public string Path { get; }
        public string Name { get; }
        public string Size { get; }
        public long Bytes { get; }
        public string State { get; set; }
        public DateTime Date { get; }
    }

    /// <summary>
    /// Columns are added in BuildGrid. Row indexes returned by SelectedIndexes are positions in
    /// this grid, and each row's Tag must hold its DocumentRow, because OpenRows and
    /// ConvertSelected cast the Tag without a null check.
    /// </summary>
    private readonly DataGridView grid = new();
    /// <summary>
    /// Counter labels shown in the four stat cards; RefreshStats writes the same numbers here and
    /// into the summary labels on the next line.
    /// </summary>
    private readonly Label totalValue = ValueLabel(), readyValue = ValueLabel(), convertedValue = ValueLabel(), errorValue = ValueLabel();
    private readonly Label summaryTotal = new(), summaryReady = new(), summaryConverted = new(), summaryErrors = new(), totalSize = new();
    private readonly Label status = new(), outputLabel = new();
    private readonly ProgressBar progress = new();
    /// <summary>
    /// The 30-minute interval (1,800,000 ms) is only a starting value; the constructor and
    /// HandleAccessDeniedAsync set it again from TrialMode.
    /// </summary>
    private readonly System.Windows.Forms.Timer licenseTimer = new() { Interval = 30 * 60 * 1000 };
    private readonly System.Windows.Forms.Timer countdownTimer = new() { Interval = 1000 };
    private readonly Label renewalTitle = new();
    private readonly Label renewalRemaining = new();
    private readonly Label renewalExpiry = new();
    private readonly Button renewalButton = new();
    /// <summary>
    /// Ensures the expired-trial dialog is queued only once, even though the countdown keeps
    /// ticking every second; it is reset only after a successful renewal.
    /// </summary>
    private bool trialExpiryHandled;
    private readonly Panel workspace = new();
    /// <summary>
    /// Default output path under the user's Documents folder; ConvertSelected creates it on first
    /// use and ChooseOutputFolder replaces it.
    /// </summary>
    private string outputFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "BradaVo Çıktılar");
    /// <summary>
    /// Kept in the same order as the grid rows; AddPaths appends to both, and ClearList empties
    /// both together.
    /// </summary>
    private readonly List<DocumentRow> documents = [];
    /// <summary>
    /// Newest entry first, because ConvertSelected inserts at index 0; entries live only in memory
    /// for the life of the window.
    /// </summary>
    private readonly List<string> history = [];
    /// <summary>
    /// Set while ConvertSelected runs; its DoEvents would otherwise let a click start another run
    /// or clear the rows the loop still indexes.
    /// </summary>
    private bool converting;

    public MainForm(string[] initialFiles)
    {
        Program.ApplyAppIcon(this);
        Text = "BradaVo Desktop";
        Size = new Size(1280, 760);
        MinimumSize = new Size(1080, 650);
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Canvas;
        Font = new Font("Segoe UI", 9.5F);
        ForeColor = Navy;
        AllowDrop = true;

        // Docking is laid out from the last-added control backwards, so the header takes the full
        // top strip first, the sidebar then takes the left edge below it, and the content fills
        // what remains.
        Controls.Add(BuildContent());
        Controls.Add(BuildSidebar());
        Controls.Add(BuildHeader());

        DragEnter += DragEnterFiles;
        DragDrop += DropFiles;
        // Runs before the timers start; missing or unsupported paths in the argument are dropped
        // by AddPaths.
        AddPaths(initialFiles);
        // Trial mode checks every 5 minutes (300,000 ms); a paid licence checks every 30 minutes.
        licenseTimer.Interval = LicenseService.TrialMode ? 5 * 60 * 1000 : 30 * 60 * 1000;
        // On an allowed result only the countdown is redrawn; any other result goes to
        // HandleAccessDeniedAsync, which stops both timers before showing its dialog.
        licenseTimer.Tick += async (_, _) =>
        {
            var result = await LicenseService.VerifyCurrentOnlineAsync();
            if (result.Allowed)
            {
                RefreshLicenseCountdown();
                return;
            }
            await HandleAccessDeniedAsync(result.Error);
        };
        licenseTimer.Start();
        countdownTimer.Tick += (_, _) => RefreshLicenseCountdown();
        countdownTimer.Start();
        // Called once directly so the licence card has text before the first one-second tick.
        RefreshLicenseCountdown();
        // Stopping both timers on close keeps further ticks from running against a closed form.
        FormClosed += (_, _) => { countdownTimer.Stop(); licenseTimer.Stop(); };
    }

    /// <summary>
    /// Lays out the logo and titles at fixed positions, with the link buttons in a right-docked
    /// strip of fixed width.
    /// </summary>
    private Control BuildHeader()
    {
        var header = new Panel { Dock = DockStyle.Top, Height = 70, BackColor = Color.White };
        var logo = new RoundedPanel { Bounds = new Rectangle(22, 14, 44, 44), Radius = 10, BackColor = Color.FromArgb(7, 180, 202) };
        logo.Controls.Add(new Label { Dock = DockStyle.Fill, Text = "UDF", TextAlign = ContentAlignment.MiddleCenter, Font = new Font("Segoe UI", 9, FontStyle.Bold), ForeColor = Color.White });
        header.Controls.Add(logo);

        header.Controls.Add(new Label { Text = "BradaVo Desktop", AutoSize = true, Font = new Font("Segoe UI Semibold", 18), ForeColor = Color.FromArgb(19, 32, 55), Location = new Point(78, 12) });
        header.Controls.Add(new Label { Text = "UDF, PDF ve TIFF Açma • UDF Dönüştürme", AutoSize = true, ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(80, 43) });

        var links = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 355, Padding = new Padding(0, 18, 18, 0), FlowDirection = FlowDirection.LeftToRight, BackColor = Color.White };
        // Each link button opens its address in the default browser through OpenUrl.
        links.Controls.AddRange(
        [
            HeaderLink("Web", "https://docdesk.example"),
            HeaderLink("Android", "https://play.google.com/store/apps/details?id=com.example.doceditor"),
            HeaderLink("iOS", "https://apps.apple.com/app/0000000000"),
            HeaderLink("Yardım", "https://docdesk.example/iletisim")
        ]);
        header.Controls.Add(links);
        return header;
    }

    private Control BuildSidebar()
    {
        var sidebar = new Panel { Dock = DockStyle.Left, Width = 210, BackColor = Color.White, Padding = new Padding(10, 14, 10, 12) };

        var nav = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 330, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Color.White };
        // These buttons call the same methods as the action bar. Only "Toplu Aç" is drawn as
        // active, and no code changes that styling later.
        nav.Controls.AddRange(
        [
            NavButton("⌂   Gösterge Paneli", false, (_, _) => ShowDashboard()),
            NavButton("▣   Toplu Aç", true, (_, _) => OpenSelected()),
            NavButton("PDF   PDF Dönüştür", false, (_, _) => ConvertSelected("pdf")),
            NavButton("◷   Geçmiş", false, (_, _) => ShowHistory()),
            NavButton("◇   Lisans", false, (_, _) => ShowLicense()),
            NavButton("⚙   Ayarlar", false, (_, _) => ChooseOutputFolder())
        ]);

        var support = new RoundedPanel { Dock = DockStyle.Bottom, Height = 105, Radius = 10, BackColor = Color.FromArgb(248, 250, 252), BorderColor = Color.FromArgb(220, 228, 235) };
        support.Controls.Add(new Label { Text = "Destek Merkezi", AutoSize = true, Font = new Font("Segoe UI Semibold", 9), Location = new Point(18, 16), ForeColor = Navy });
        support.Controls.Add(new Label { Text = "info@docdesk.example", AutoSize = true, Location = new Point(18, 41), ForeColor = Color.FromArgb(100, 116, 139) });
        var supportButton = FlatButton("Destek sayfası", Cyan, 150); supportButton.Location = new Point(17, 65); supportButton.Height = 28;
        supportButton.Click += (_, _) => OpenUrl("https://docdesk.example/iletisim");
        support.Controls.Add(supportButton);

        // The labels and button in this card are form fields, so RefreshLicenseCountdown can
        // rewrite their text and colour on every tick.
        var renewal = new Panel { Dock = DockStyle.Bottom, Height = 162, BackColor = Color.White, Padding = new Padding(0, 0, 0, 10) };
        var renewalCard = new RoundedPanel { Dock = DockStyle.Fill, Radius = 10, BackColor = Color.FromArgb(239, 250, 252), BorderColor = Color.FromArgb(165, 226, 235) };
        renewalTitle.Text = "Lisans Süresi";
        renewalTitle.AutoSize = true;
        renewalTitle.Font = new Font("Segoe UI Semibold", 9.5f);
        renewalTitle.Location = new Point(16, 12);
        renewalTitle.ForeColor = Navy;
        renewalCard.Controls.Add(renewalTitle);
        renewalRemaining.SetBounds(16, 35, 160, 27);
        renewalRemaining.Font = new Font("Segoe UI Semibold", 13f);
        renewalRemaining.ForeColor = Cyan;
        renewalCard.Controls.Add(renewalRemaining);
        renewalExpiry.SetBounds(16, 63, 162, 20);
        renewalExpiry.Font = new Font("Segoe UI", 8.5f);
        renewalExpiry.ForeColor = Color.FromArgb(100, 116, 139);
        renewalCard.Controls.Add(renewalExpiry);
        renewalCard.Controls.Add(new Label
        {
            Text = "1 Ay 299 TL  •  3 Ay 799 TL\n1 Yıl 2.399 TL",
            AutoSize = true,
            Font = new Font("Segoe UI", 7.5f),
            Location = new Point(16, 82),
            ForeColor = Color.FromArgb(71, 85, 105)
        });
        renewalButton.Text = "Lisansı Yenile";
        renewalButton.SetBounds(11, 113, 158, 30);
        renewalButton.FlatStyle = FlatStyle.Flat;
        renewalButton.BackColor = Color.FromArgb(13, 148, 136);
        renewalButton.ForeColor = Color.White;
        renewalButton.Cursor = Cursors.Hand;
        renewalButton.FlatAppearance.BorderSize = 0;
        // Opens the purchase dialog; see RenewLicenseAsync for what happens after it closes.
        renewalButton.Click += async (_, _) => await RenewLicenseAsync();
        renewalCard.Controls.Add(renewalButton);
        renewal.Controls.Add(renewalCard);

        // Bottom-docked controls added later sit lower, so the version label ends at the very
        // bottom, the support card above it, the renewal card above that, and the navigation at
        // the top.
        sidebar.Controls.Add(nav);
        sidebar.Controls.Add(renewal);
        sidebar.Controls.Add(support);
        sidebar.Controls.Add(new Label { Dock = DockStyle.Bottom, Height = 28, Text = "v2.0 • 64-bit", ForeColor = Color.FromArgb(148, 163, 184), TextAlign = ContentAlignment.MiddleLeft });
        return sidebar;
    }

    /// <summary>
    /// Redraws the licence card from the expiry time. It is called every second by countdownTimer
    /// and after each successful online check or renewal.
    /// </summary>
    private void RefreshLicenseCountdown()
    {
        // The expiry from the last online result wins; the locally loaded licence is used only
        // when no online expiry is available.
        var expiry = LicenseService.LastOnlineResult?.ExpiresUtc;
        if (expiry is null && LicenseService.TryLoad(out var local) && local is not null)
            expiry = local.ExpiresUtc.ToUniversalTime();

        // Title and button text switch between demo and licence wording on every call, so a change
        // of TrialMode shows up on the next tick.
        renewalTitle.Text = LicenseService.TrialMode ? "Demo Süresi" : "Lisans Süresi";
        renewalButton.Text = LicenseService.TrialMode ? "Lisans Satın Al" : "Lisansı Yenile";
        if (expiry is null)
        {
            renewalRemaining.Text = "Lisans yok";
            renewalRemaining.ForeColor = Color.FromArgb(220, 38, 38);
            renewalExpiry.Text = "Etkinleştirme gerekli";
            return;
        }

        // Both sides are UTC, so the local time zone does not shift the remaining time; only the
        // displayed end time is converted to local.
        var remaining = expiry.Value - DateTime.UtcNow;
        renewalExpiry.Text = $"Bitiş: {expiry.Value.ToLocalTime():dd.MM.yyyy HH:mm}";
        if (remaining <= TimeSpan.Zero)
        {
            renewalRemaining.Text = "Süresi doldu";
            renewalRemaining.ForeColor = Color.FromArgb(220, 38, 38);
            // Only an expired trial forces the access dialog from here. An expired paid licence
            // just shows the text until the periodic online check reports a denial.
            if (LicenseService.TrialMode && !trialExpiryHandled)
            {
                trialExpiryHandled = true;
                // BeginInvoke posts the dialog to the message queue, so it opens after this tick
                // handler returns rather than inside it.
                BeginInvoke(new Action(async () =>
                {
                    await HandleAccessDeniedAsync("1 günlük ücretsiz demo süreniz sona erdi.");
                }));
            }
            return;
        }

        // Whole days come from truncating TotalDays, and the clock part uses the hour, minute and
        // second components. For example, 2.5 days left shows "2 gün 12:00:00".
        renewalRemaining.Text = $"{(int)remaining.TotalDays} gün {remaining.Hours:00}:{remaining.Minutes:00}:{remaining.Seconds:00}";
        // Colour thresholds: 7 days or fewer is red, 8 to 30 days is amber, and above 30 is cyan.
        // For example, 10.2 days left is amber.
        renewalRemaining.ForeColor = remaining.TotalDays <= 7 ? Color.FromArgb(220, 38, 38) : remaining.TotalDays <= 30 ? Color.FromArgb(217, 119, 6) : Cyan;
    }

    /// <summary>
    /// Dims the window while the modal purchase dialog is open. Only an OK result triggers a fresh
    /// online check, and if that check is not allowed, nothing changes here.
    /// </summary>
    private async Task RenewLicenseAsync()
    {
        Opacity = 0.78;
        using var purchase = new LicensePurchaseForm("Lisans sürenizi güvenli ödeme ile uzatabilirsiniz.");
        var completed = purchase.ShowDialog(this) == DialogResult.OK;
        Opacity = 1;
        if (!completed) return;
        if ((await LicenseService.VerifyCurrentOnlineAsync()).Allowed)
            RefreshLicenseCountdown();
    }

    /// <summary>
    /// Stops both timers first, so no tick can reopen this flow while the dialog is shown, then
    /// disables and dims the window.
    /// </summary>
    private async Task HandleAccessDeniedAsync(string? reason)
    {
        licenseTimer.Stop();
        countdownTimer.Stop();
        Enabled = false;
        Opacity = 0.72;
        bool renewed;
        // A licence that loads locally gets the purchase (renewal) dialog; with no local licence
        // the activation form is shown instead.
        if (LicenseService.TryLoad(out _))
        {
            using var purchase = new LicensePurchaseForm(reason);
            renewed = purchase.ShowDialog(this) == DialogResult.OK;
        }
        else
        {
            using var form = new LicenseForm(reason);
            renewed = form.ShowDialog(this) == DialogResult.OK;
        }
        Opacity = 1;
        Enabled = true;
        // Cancelling either dialog closes the main window.
        if (!renewed)
        {
            Close();
            return;
        }
        // A successful dialog is not enough on its own: a fresh online check must also allow
        // access, or the window closes.
        if (!(await LicenseService.VerifyCurrentOnlineAsync()).Allowed)
        {
            Close();
            return;
        }
        // Resetting the flag lets a later trial expiry prompt again, and the interval is
        // recomputed because TrialMode may have changed after a purchase.
        trialExpiryHandled = false;
        licenseTimer.Interval = LicenseService.TrialMode ? 5 * 60 * 1000 : 30 * 60 * 1000;
        RefreshLicenseCountdown();
        countdownTimer.Start();
        licenseTimer.Start();
    }

    /// <summary>
    /// The main area is added first and the stats last, so the stats dock at the very top, the
    /// action bar below them, and the main area fills the rest.
    /// </summary>
    private Control BuildContent()
    {
        var content = new Panel { Dock = DockStyle.Fill, BackColor = Canvas, Padding = new Padding(16, 14, 16, 14) };

        workspace.Dock = DockStyle.Fill;
        workspace.BackColor = Canvas;
        workspace.Controls.Add(BuildMainArea());
        workspace.Controls.Add(BuildActions());
        workspace.Controls.Add(BuildStats());
        content.Controls.Add(workspace);
        return content;
    }

    private Control BuildStats()
    {
        var panel = new TableLayoutPanel { Dock = DockStyle.Top, Height = 94, ColumnCount = 4, Padding = new Padding(0, 0, 0, 10), BackColor = Canvas };
        // Four equal 25% columns, one per stat card.
        for (int i = 0; i < 4; i++) panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25));
        panel.Controls.Add(StatCard("Toplam Dosya", totalValue, "Listelenen dosya sayısı", Color.FromArgb(224, 239, 255), Blue), 0, 0);
        panel.Controls.Add(StatCard("Hazır", readyValue, "İşleme hazır", Color.FromArgb(229, 248, 231), Color.FromArgb(42, 165, 65)), 1, 0);
        panel.Controls.Add(StatCard("Dönüştürüldü", convertedValue, "Başarıyla tamamlandı", Color.FromArgb(222, 247, 250), Cyan), 2, 0);
        panel.Controls.Add(StatCard("Hata", errorValue, "İşlem başarısız", Color.FromArgb(255, 234, 234), Color.FromArgb(225, 62, 62)), 3, 0);
        return panel;
    }

    /// <summary>
    /// The buttons sit in a non-wrapping flow panel with AutoScroll, so a narrow window scrolls the
    /// bar sideways instead of wrapping it.
    /// </summary>
    private Control BuildActions()
    {
        var card = new RoundedPanel { Dock = DockStyle.Top, Height = 76, Radius = 10, BackColor = Color.White, BorderColor = Color.FromArgb(225, 232, 239), Padding = new Padding(12, 10, 12, 10) };
        var bar = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true, BackColor = Color.White };
        var addFolder = OutlineButton("▰  Klasör Seç", 130); addFolder.Click += (_, _) => AddFolder();
        var addFile = OutlineButton("▧  Dosya Ekle", 125); addFile.Click += (_, _) => AddFiles();
        var open = FlatButton("▶  Toplu Aç", Cyan, 135); open.Click += (_, _) => OpenSelected();
        var pdf = OutlineButton("PDF'ye Çevir", 135);
        pdf.Click += (_, _) => ConvertSelected("pdf");
        var folder = OutlineButton("▰  Çıktı Klasörü", 145); folder.Click += (_, _) => ChooseOutputFolder();
        var clear = OutlineButton("Listeyi Temizle", 135); clear.Click += (_, _) => ClearList();
        var deletePdf = OutlineButton("PDF Sil", 95);
        deletePdf.ForeColor = Color.FromArgb(200, 45, 45);
        deletePdf.Click += (_, _) => DeletePdfs();
        bar.Controls.AddRange([addFolder, addFile, open, pdf, folder, clear, deletePdf]);
        card.Controls.Add(bar);
        return card;
    }

    private Control BuildMainArea()
    {
        var area = new Panel { Dock = DockStyle.Fill, BackColor = Canvas, Padding = new Padding(0, 10, 0, 0) };
        var right = BuildRightColumn();
        // The right column keeps a fixed width of 225 pixels and the left panel takes the
        // remaining width.
        right.Dock = DockStyle.Right; right.Width = 225;
        var left = new Panel { Dock = DockStyle.Fill, BackColor = Canvas, Padding = new Padding(0, 0, 10, 0) };
        left.Controls.Add(BuildProgress());
        left.Controls.Add(BuildGrid());
        area.Controls.Add(left);
        area.Controls.Add(right);
        return area;
    }

    private Control BuildGrid()
    {
        var holder = new RoundedPanel { Dock = DockStyle.Fill, Radius = 10, BackColor = Color.White, BorderColor = Color.FromArgb(225, 232, 239), Padding = new Padding(8) };
        grid.Dock = DockStyle.Fill;
        grid.BackgroundColor = Color.White; grid.BorderStyle = BorderStyle.None;
        grid.AllowUserToAddRows = false; grid.AllowUserToDeleteRows = false; grid.AllowUserToResizeRows = false;
        // The grid as a whole is editable so the checkbox column can be toggled; every text column
        // is marked ReadOnly on its own.
        grid.ReadOnly = false; grid.RowHeadersVisible = false; grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect; grid.MultiSelect = true;
        grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        grid.ColumnHeadersHeight = 38; grid.RowTemplate.Height = 39;
        grid.GridColor = Color.FromArgb(232, 237, 242);
        grid.EnableHeadersVisualStyles = false;
        grid.ColumnHeadersDefaultCellStyle = new DataGridViewCellStyle { BackColor = Color.FromArgb(249, 251, 252), ForeColor = Navy, Font = new Font("Segoe UI Semibold", 9), SelectionBackColor = Color.FromArgb(249, 251, 252) };
        grid.DefaultCellStyle = new DataGridViewCellStyle { BackColor = Color.White, ForeColor = Navy, SelectionBackColor = Color.FromArgb(230, 247, 250), SelectionForeColor = Navy, Padding = new Padding(4, 0, 4, 0) };
        // Mono does not fill a cell style's missing font from the grid, and paints no cell without one.
        grid.DefaultCellStyle.Font = Font;
        // "pick" is the checkbox that SelectedIndexes reads first. AddPaths adds every row already
        // checked.
        grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "pick", HeaderText = "", FillWeight = 8, MinimumWidth = 32 });
        grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "name", HeaderText = "Dosya Adı", FillWeight = 48, ReadOnly = true });
        grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "size", HeaderText = "Boyut", FillWeight = 18, ReadOnly = true });
        grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "state", HeaderText = "Durum", FillWeight = 24, ReadOnly = true });
        grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "date", HeaderText = "Tarih", FillWeight = 25, ReadOnly = true });
        grid.Columns.Add(new DataGridViewButtonColumn { Name = "action", HeaderText = "İşlem", Text = "Aç", UseColumnTextForButtonValue = true, FillWeight = 14, FlatStyle = FlatStyle.Flat });
        // Only clicks on the "action" button column open a row; a header click has RowIndex -1 and
        // is ignored.
        grid.CellContentClick += (_, e) => { if (e.RowIndex >= 0 && e.ColumnIndex == grid.Columns["action"]!.Index) OpenRows([e.RowIndex]); };
        grid.CellDoubleClick += (_, e) => { if (e.RowIndex >= 0) OpenRows([e.RowIndex]); };
        // Colours the state cell by its exact text: "Hata" is red, "Açıldı" is blue, and every
        // other value is green.
        grid.CellFormatting += (_, e) =>
        {
            if (grid.Columns[e.ColumnIndex].Name != "state" || e.Value is not string state) return;
            e.CellStyle!.ForeColor = state == "Hata" ? Color.FromArgb(210, 45, 45) :
                state == "Açıldı" ? Blue : Color.FromArgb(35, 150, 62);
        };
        grid.DragEnter += DragEnterFiles; grid.DragDrop += DropFiles; grid.AllowDrop = true;
        holder.Controls.Add(grid);
        return holder;
    }

    private Control BuildProgress()
    {
        var card = new RoundedPanel { Dock = DockStyle.Bottom, Height = 78, Radius = 10, BackColor = Color.White, BorderColor = Color.FromArgb(225, 232, 239), Padding = new Padding(16, 10, 16, 10) };
        card.Controls.Add(new Label { Text = "⟳  Toplu İşlem Durumu", AutoSize = true, Font = new Font("Segoe UI Semibold", 9.5f), ForeColor = Navy, Location = new Point(16, 9) });
        // The bar's Maximum is set per run in ConvertSelected, and its Value is reset by
        // ClearList.
        progress.SetBounds(17, 35, 440, 16); progress.Style = ProgressBarStyle.Continuous; card.Controls.Add(progress);
        status.AutoSize = true; status.Text = "İşlem bekleniyor"; status.ForeColor = Color.FromArgb(100, 116, 139); status.Location = new Point(470, 36); card.Controls.Add(status);
        outputLabel.AutoSize = true; outputLabel.Text = "Çıktı: " + outputFolder; outputLabel.ForeColor = Color.FromArgb(148, 163, 184); outputLabel.Location = new Point(17, 56); card.Controls.Add(outputLabel);
        return card;
    }

    /// <summary>
    /// Builds the summary card and the licence card. The licence card's text is computed once,
    /// here, and RefreshLicenseCountdown does not update these labels.
    /// </summary>
    private Control BuildRightColumn()
    {
        var column = new Panel { BackColor = Canvas, Padding = new Padding(0, 0, 0, 0) };

        var summary = new RoundedPanel { Dock = DockStyle.Top, Height = 215, Radius = 10, BackColor = Color.White, BorderColor = Color.FromArgb(225, 232, 239) };
        summary.Controls.Add(new Label { Text = "▥  İşlem Özeti", AutoSize = true, Font = new Font("Segoe UI Semibold", 10), Location = new Point(17, 16), ForeColor = Navy });
        AddSummaryLine(summary, "Toplam Dosya", summaryTotal, 52, Blue);
        AddSummaryLine(summary, "Hazır", summaryReady, 82, Color.FromArgb(43, 165, 65));
        AddSummaryLine(summary, "Dönüştürüldü", summaryConverted, 112, Cyan);
        AddSummaryLine(summary, "Hata", summaryErrors, 142, Color.FromArgb(225, 62, 62));
        summary.Controls.Add(new Label { Text = "Toplam Boyut", AutoSize = true, Location = new Point(18, 180), ForeColor = Color.FromArgb(100, 116, 139) });
        totalSize.AutoSize = true; totalSize.Location = new Point(158, 180); totalSize.ForeColor = Navy; summary.Controls.Add(totalSize);

        var license = new RoundedPanel { Dock = DockStyle.Top, Height = 214, Radius = 10, BackColor = Color.White, BorderColor = Color.FromArgb(225, 232, 239), Margin = new Padding(0, 10, 0, 0) };
        license.Controls.Add(new Label { Text = "◇  Lisans Bilgisi", AutoSize = true, Font = new Font("Segoe UI Semibold", 10), Location = new Point(17, 16), ForeColor = Navy });
        // In trial mode the expiry comes only from the online result, or shows "—" when there is
        // none. Otherwise the customer name comes from the local licence, and the online expiry is
        // preferred over the local one.
        string customer = LicenseService.TrialMode ? "1 Günlük Ücretsiz Demo" : "Lisans bulunamadı";
        string expiry = LicenseService.LastOnlineResult?.ExpiresUtc?.ToLocalTime().ToString("dd.MM.yyyy") ?? "—";
        if (!LicenseService.TrialMode && LicenseService.TryLoad(out var local) && local is not null)
        {
            customer = local.Customer;
            expiry = (LicenseService.LastOnlineResult?.ExpiresUtc ?? local.ExpiresUtc)
                .ToLocalTime().ToString("dd.MM.yyyy");
        }
        license.Controls.Add(new Label { Text = "✓", AutoSize = true, Font = new Font("Segoe UI", 24, FontStyle.Bold), ForeColor = Cyan, Location = new Point(17, 52) });
        license.Controls.Add(new Label { Text = customer, AutoEllipsis = true, Width = 155, Font = new Font("Segoe UI Semibold", 11), Location = new Point(57, 60), ForeColor = Navy });
        license.Controls.Add(new Label { Text = $"Bitiş: {expiry}", AutoSize = true, Location = new Point(20, 110), ForeColor = Color.FromArgb(80, 96, 120) });
        license.Controls.Add(new Label { Text = "1 cihaz aktif (yerel)", AutoSize = true, Location = new Point(20, 140), ForeColor = Color.FromArgb(80, 96, 120) });
        var manage = OutlineButton("Lisansı Yönet", 185); manage.Location = new Point(18, 166); manage.Height = 34;
        manage.Click += (_, _) => OpenUrl("https://docdesk.example/panel");
        license.Controls.Add(manage);

        // Top-docked controls added later sit higher, so the summary ends on top, then a 10-pixel
        // spacer, then the licence card.
        column.Controls.Add(license);
        column.Controls.Add(new Panel { Dock = DockStyle.Top, Height = 10, BackColor = Canvas });
        column.Controls.Add(summary);
        return column;
    }

    /// <summary>
    /// The value label passed in is a form field, so after it is placed here RefreshStats can
    /// change its text without searching the card.
    /// </summary>
    private static RoundedPanel StatCard(string title, Label value, string subtitle, Color iconBack, Color iconColor)
    {
        var card = new RoundedPanel { Dock = DockStyle.Fill, Margin = new Padding(5, 0, 5, 0), Radius = 10, BackColor = Color.White, BorderColor = Color.FromArgb(225, 232, 239) };
        var icon = new RoundedPanel { Bounds = new Rectangle(16, 17, 48, 48), Radius = 24, BackColor = iconBack };
        icon.Controls.Add(new Label { Dock = DockStyle.Fill, Text = "●", TextAlign = ContentAlignment.MiddleCenter, ForeColor = iconColor, Font = new Font("Segoe UI", 14) });
        card.Controls.Add(icon);
        card.Controls.Add(new Label { Text = title, AutoSize = true, Location = new Point(78, 14), ForeColor = Color.FromArgb(71, 85, 105) });
        value.Location = new Point(78, 31); card.Controls.Add(value);
        card.Controls.Add(new Label { Text = subtitle, AutoSize = true, Location = new Point(78, 59), ForeColor = Color.FromArgb(148, 163, 184), Font = new Font("Segoe UI", 8.5f) });
        return card;
    }

    /// <summary>
    /// Starts at "0" so the cards look complete before the first RefreshStats call.
    /// </summary>
    private static Label ValueLabel() => new() { Text = "0", AutoSize = true, Font = new Font("Segoe UI Semibold", 17), ForeColor = Color.FromArgb(23, 37, 61) };

    /// <summary>
    /// Places a coloured dot, a caption and the shared value label on one row at height y.
    /// </summary>
    private static void AddSummaryLine(Control card, string text, Label value, int y, Color color)
    {
        card.Controls.Add(new Label { Text = "●", AutoSize = true, ForeColor = color, Location = new Point(18, y) });
        card.Controls.Add(new Label { Text = text, AutoSize = true, ForeColor = Color.FromArgb(71, 85, 105), Location = new Point(37, y) });
        value.AutoSize = true; value.ForeColor = Navy; value.Location = new Point(184, y); card.Controls.Add(value);
    }

    private static Button FlatButton(string text, Color color, int width)
    {
        var b = new Button { Text = text, Width = width, Height = 42, Margin = new Padding(5) };
        b.FlatStyle = FlatStyle.Flat; b.BackColor = color; b.ForeColor = Color.White; b.Cursor = Cursors.Hand; b.FlatAppearance.BorderSize = 0;
        return b;
    }

    private static Button OutlineButton(string text, int width)
    {
        var b = new Button { Text = text, Width = width, Height = 42, Margin = new Padding(5) };
        b.FlatStyle = FlatStyle.Flat; b.BackColor = Color.White; b.ForeColor = Color.FromArgb(5, 139, 166); b.Cursor = Cursors.Hand;
        b.FlatAppearance.BorderColor = Color.FromArgb(12, 169, 195); b.FlatAppearance.BorderSize = 1;
        return b;
    }

    /// <summary>
    /// Only the "active" flag changes the colours and weight; the button's click handler is
    /// attached as given.
    /// </summary>
    private static Button NavButton(string text, bool active, EventHandler click)
    {
        var b = new Button { Text = text, TextAlign = ContentAlignment.MiddleLeft, Width = 188, Height = 48, Margin = new Padding(0, 2, 0, 2), Padding = new Padding(14, 0, 0, 0) };
        b.FlatStyle = FlatStyle.Flat; b.FlatAppearance.BorderSize = 0;
        b.BackColor = active ? Color.FromArgb(227, 247, 250) : Color.White;
        b.ForeColor = active ? Color.FromArgb(4, 145, 173) : Color.FromArgb(71, 85, 105);
        b.Font = new Font("Segoe UI", 9.5f, active ? FontStyle.Bold : FontStyle.Regular);
        b.Cursor = Cursors.Hand; b.Click += click;
        return b;
    }

    private static Button HeaderLink(string text, string url)
    {
        var b = new Button { Text = text, AutoSize = true, Height = 32, Margin = new Padding(3) };
        b.FlatStyle = FlatStyle.Flat; b.BackColor = Color.White; b.ForeColor = Color.FromArgb(71, 85, 105); b.Cursor = Cursors.Hand;
        b.FlatAppearance.BorderSize = 0; b.Click += (_, _) => OpenUrl(url);
        return b;
    }

    /// <summary>
    /// UseShellExecute must be true for a URL to open in the default browser; without it the string
    /// would be started as a program. Mono 6.8 on Linux fails to hand such a URL on to xdg-open
    /// ("Cannot find the specified file"), so there xdg-open is started directly.
    /// </summary>
    internal static void OpenUrl(string url) => Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? new ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false } : new ProcessStartInfo(url) { UseShellExecute = true });
    /// <summary>
    /// Matches the extension case-insensitively, so "A.PDF" passes while "a.tif.bak" does not. The
    /// file's contents are not checked.
    /// </summary>
    private static bool IsSupported(string path)
    {
        var ext = Path.GetExtension(path);
        return ext.Equals(".udf", StringComparison.OrdinalIgnoreCase) ||
               ext.Equals(".pdf", StringComparison.OrdinalIgnoreCase) ||
               ext.Equals(".tif", StringComparison.OrdinalIgnoreCase) ||
               ext.Equals(".tiff", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsUdf(string path) =>
        Path.GetExtension(path).Equals(".udf", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Multi-select file dialog whose filters match the extensions IsSupported accepts; cancelling
    /// adds nothing.
    /// </summary>
    private void AddFiles()
    {
        using var dialog = new OpenFileDialog
        {
            Filter = "Desteklenen belgeler (*.udf;*.pdf;*.tif;*.tiff)|*.udf;*.pdf;*.tif;*.tiff|UYAP UDF (*.udf)|*.udf|PDF (*.pdf)|*.pdf|TIFF (*.tif;*.tiff)|*.tif;*.tiff",
            Multiselect = true,
            Title = "UDF, PDF veya TIFF belgelerini seçin"
        };
        if (dialog.ShowDialog() == DialogResult.OK) AddPaths(dialog.FileNames);
    }

    private void AddFolder()
    {
        using var dialog = new FolderBrowserDialog { Description = "Belge klasörünü seçin", UseDescriptionForTitle = true };
        if (dialog.ShowDialog() != DialogResult.OK) return;
        // Scans the chosen folder and all its subfolders, passing only supported files on to
        // AddPaths.
        AddPaths(ReadableFiles(dialog.SelectedPath).Where(IsSupported));
    }

    /// <summary>
    /// Every file in the folder and its subfolders; a subfolder whose listing is denied (such as a
    /// protected junction under Documents) is passed over with all below it.
    /// </summary>
    private static IEnumerable<string> ReadableFiles(string folder)
    {
        string[] files, subfolders;
        try { files = Directory.GetFiles(folder); subfolders = Directory.GetDirectories(folder); }
        catch (UnauthorizedAccessException) { return []; }
        return files.Concat(subfolders.SelectMany(ReadableFiles));
    }

    /// <summary>
    /// Adds files to both the list and the grid. Non-existent or unsupported paths are skipped, and
    /// duplicates are removed by full path, case-insensitively. Because the set is seeded with the
    /// existing rows and also grows during the loop, "C:\a\x.udf" and "c:\A\X.UDF" are added once,
    /// whether they arrive together or in separate calls.
    /// </summary>
    private void AddPaths(IEnumerable<string> paths)
    {
        var existing = documents.Select(x => x.Path).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var path in paths.Where(File.Exists).Where(IsSupported))
        {
            var full = Path.GetFullPath(path);
            if (!existing.Add(full)) continue;
            var info = new FileInfo(full);
            // New rows start in the "Hazır" state; Bytes keeps the raw length for the total-size
            // sum.
            var row = new DocumentRow(full, info.Name, FormatSize(info.Length), info.Length, "Hazır", info.LastWriteTime);
            documents.Add(row);
            // Values follow the column order from BuildGrid: pick (checked), name, size, state,
            // date, then the button text.
            var index = grid.Rows.Add(true, row.Name, row.Size, row.State, row.Date.ToString("dd.MM.yyyy HH:mm"), "Aç");
            grid.Rows[index].Tag = row;
        }
        // Recounts once after the batch, even when nothing was added.
        RefreshStats();
    }

    /// <summary>
    /// Checked rows take priority over highlighted rows. With five rows and rows 1 and 3 checked,
    /// the result is [1, 3] whatever is highlighted. The highlighted rows are used only when no
    /// checkbox is ticked.
    /// </summary>
    private IEnumerable<int> SelectedIndexes()
    {
        var checkedRows = grid.Rows.Cast<DataGridViewRow>().Where(r => Convert.ToBoolean(r.Cells["pick"].Value ?? false)).Select(r => r.Index).ToArray();
        return checkedRows.Length > 0 ? checkedRows : grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index);
    }

    private void OpenSelected()
    {
        var indexes = SelectedIndexes().ToArray();
        // An empty result means no row is checked or highlighted, which also covers an empty list.
        if (indexes.Length == 0) { MessageBox.Show("Önce en az bir belge ekleyin."); return; }
        OpenRows(indexes);
    }

    /// <summary>
    /// Out-of-range indexes are ignored and duplicate paths removed before a single modal viewer
    /// opens with all of them.
    /// </summary>
    private void OpenRows(IEnumerable<int> indexes)
    {
        var paths = indexes.Distinct().Where(i => i >= 0 && i < grid.Rows.Count).Select(i => ((DocumentRow)grid.Rows[i].Tag!).Path).ToArray();
        if (paths.Length == 0) return;

        using var viewer = new DocumentViewerForm(paths);
        viewer.ShowDialog(this);
        // After the viewer closes, every opened row is set to "Açıldı", whatever its earlier state
        // was. A row in "PDF Oluşturuldu" therefore stops counting as converted in RefreshStats.
        foreach (var i in indexes.Where(i => i >= 0 && i < grid.Rows.Count))
        {
            var row = (DocumentRow)grid.Rows[i].Tag!;
            row.State = "Açıldı";
            grid.Rows[i].Cells["state"].Value = "Açıldı";
        }
        RefreshStats();
    }

    /// <summary>
    /// Converts the selected UDF rows one at a time on the UI thread; PDF and TIFF rows in the
    /// selection are left out and reported as skipped.
    /// </summary>
    private void ConvertSelected(string format)
    {
        if (converting) return;
        var selected = SelectedIndexes().Distinct().ToArray();
        var indexes = selected.Where(i => i >= 0 && i < grid.Rows.Count && IsUdf(((DocumentRow)grid.Rows[i].Tag!).Path)).ToArray();
        if (indexes.Length == 0)
        {
            MessageBox.Show("Dönüştürme yalnızca UDF belgeleri için kullanılabilir.");
            return;
        }
        // Creates the output folder when it is missing; an existing folder is left as it is.
        Directory.CreateDirectory(outputFolder);
        progress.Maximum = indexes.Length; progress.Value = 0;
        var failed = 0;
        converting = true;
        foreach (var index in indexes)
        {
            var row = (DocumentRow)grid.Rows[index].Tag!;
            try
            {
                // DoEvents lets the status label and progress bar repaint during this synchronous
                // loop; it also lets other queued window messages run.
                status.Text = "İşleniyor: " + row.Name; Application.DoEvents();
                var doc = UdfDocumentConverter.Read(row.Path);
                // Uses the source file name with the new extension, numbered if that name is
                // already taken in the output folder.
                var target = UniquePath(outputFolder, Path.GetFileNameWithoutExtension(row.Path), format);
                if (format == "pdf") UdfDocumentConverter.SavePdf(doc, target); else UdfDocumentConverter.SaveDocx(doc, target);
                row.State = format == "pdf" ? "PDF Oluşturuldu" : "Dönüştürüldü";
                history.Insert(0, $"{DateTime.Now:g} • {row.Name} → {target}");
            }
            catch (Exception ex)
            {
                // Any exception marks only this row as failed and adds its message to history; the
                // loop then continues with the next row.
                row.State = "Hata"; failed++;
                history.Insert(0, $"{DateTime.Now:g} • HATA • {row.Name}: {ex.Message}");
            }
            grid.Rows[index].Cells["state"].Value = row.State;
            progress.Value++;
        }
        converting = false;
        // With 5 UDF rows and 1 failure, the status reads "4/5 UDF tamamlandı".
        status.Text = $"{indexes.Length - failed}/{indexes.Length} UDF tamamlandı";
        RefreshStats();
        // Selected rows that are not UDF files. For example, 7 selected rows with 5 UDF files give
        // 2 skipped.
        var skipped = selected.Length - indexes.Length;
        var completionMessage = failed == 0 ? "İşlem başarıyla tamamlandı." : $"{failed} UDF dönüştürülemedi.";
        if (skipped > 0) completionMessage += $"\n{skipped} PDF/TIFF yalnızca görüntülendiği için atlandı.";
        MessageBox.Show(completionMessage,
            "BradaVo", MessageBoxButtons.OK, failed == 0 ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
    }

    private void ChooseOutputFolder()
    {
        // The dialog starts at the current output folder only if it exists. Choosing a folder does
        // not create it; ConvertSelected does that.
        using var dialog = new FolderBrowserDialog { Description = "Çıktı klasörünü seçin", SelectedPath = Directory.Exists(outputFolder) ? outputFolder : "", UseDescriptionForTitle = true };
        if (dialog.ShowDialog() == DialogResult.OK) { outputFolder = dialog.SelectedPath; outputLabel.Text = "Çıktı: " + outputFolder; }
    }

    /// <summary>
    /// Empties the list, grid, progress bar and counters; history entries and files on disk stay.
    /// </summary>
    private void ClearList()
    {
        if (documents.Count == 0 || converting) return;
        if (MessageBox.Show("Liste temizlensin mi? Dosyalar bilgisayardan silinmez.", "Listeyi temizle", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        documents.Clear(); grid.Rows.Clear(); progress.Value = 0; status.Text = "İşlem bekleniyor"; RefreshStats();
    }

    /// <summary>
    /// Works on PDF files chosen in a dialog, independent of the grid. Confirmed files go to the
    /// Recycle Bin, and rows that list those files are not removed.
    /// </summary>
    private void DeletePdfs()
    {
        using var dialog = new OpenFileDialog
        {
            Filter = "PDF belgeleri (*.pdf)|*.pdf",
            Multiselect = true,
            InitialDirectory = Directory.Exists(outputFolder) ? outputFolder : "",
            Title = "Silinecek PDF dosyalarını seçin"
        };
        if (dialog.ShowDialog() != DialogResult.OK || dialog.FileNames.Length == 0) return;

        var answer = MessageBox.Show(
            $"{dialog.FileNames.Length} PDF Geri Dönüşüm Kutusu'na gönderilsin mi?",
            "PDF Sil", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (answer != DialogResult.Yes) return;

        foreach (var file in dialog.FileNames)
        {
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(
                file,
                Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
        }
    }

    /// <summary>
    /// Only changes the status text.
    /// </summary>
    private void ShowDashboard() => status.Text = "Gösterge paneli";
    /// <summary>
    /// Shows at most the 20 newest history entries.
    /// </summary>
    private void ShowHistory() => MessageBox.Show(history.Count == 0 ? "Henüz işlem geçmişi yok." : string.Join("\n", history.Take(20)), "İşlem Geçmişi", MessageBoxButtons.OK, MessageBoxIcon.Information);
    /// <summary>
    /// Trial mode shows the demo expiry and device id. A loaded local licence shows the customer
    /// name and expiry, preferring the online expiry. With neither, the activation form opens.
    /// </summary>
    private void ShowLicense()
    {
        if (LicenseService.TrialMode)
        {
            var until = LicenseService.LastOnlineResult?.ExpiresUtc?.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
            MessageBox.Show($"1 Günlük Ücretsiz Demo\nBitiş: {until}\nCihaz: {LicenseService.MachineId}", "Demo Bilgisi");
        }
        else if (LicenseService.TryLoad(out var payload) && payload is not null)
        {
            var until = (LicenseService.LastOnlineResult?.ExpiresUtc ?? payload.ExpiresUtc).ToLocalTime();
            MessageBox.Show($"Müşteri: {payload.Customer}\nBitiş: {until:dd.MM.yyyy}\nCihaz: {LicenseService.MachineId}", "Lisans Bilgisi");
        }
        else
        {
            using var form = new LicenseForm(null);
            form.ShowDialog(this);
        }
    }
    /// <summary>
    /// Every count is derived from the State strings. "Açıldı" counts as none of ready, converted
    /// or error, so the counts need not add up to the total. With rows Hazır, Açıldı, PDF
    /// Oluşturuldu and Hata, the cards show total 4, ready 1, converted 1 and error 1.
    /// </summary>
    private void RefreshStats()
    {
        int ready = documents.Count(x => x.State == "Hazır");
        int converted = documents.Count(x => x.State.Contains("Oluşturuldu") || x.State == "Dönüştürüldü");
        int error = documents.Count(x => x.State == "Hata");
        totalValue.Text = documents.Count.ToString(); readyValue.Text = ready.ToString(); convertedValue.Text = converted.ToString(); errorValue.Text = error.ToString();
        summaryTotal.Text = documents.Count.ToString(); summaryReady.Text = ready.ToString(); summaryConverted.Text = converted.ToString(); summaryErrors.Text = error.ToString();
        totalSize.Text = FormatSize(documents.Sum(x => x.Bytes));
    }
    /// <summary>
    /// Shows the copy cursor only for file drops; anything else keeps the default effect, and the
    /// drop is refused.
    /// </summary>
    private void DragEnterFiles(object? sender, DragEventArgs e) { if (e.Data?.GetDataPresent(DataFormats.FileDrop) == true) e.Effect = DragDropEffects.Copy; }
    private void DropFiles(object? sender, DragEventArgs e)
    {
        // Dropped folders are expanded recursively, while dropped files go to AddPaths as they
        // are, to be filtered there.
        var paths = (string[]?)e.Data?.GetData(DataFormats.FileDrop) ?? [];
        AddPaths(paths.SelectMany(p => Directory.Exists(p) ? ReadableFiles(p).Where(IsSupported) : [p]));
    }
    /// <summary>
    /// Appends " (n)" starting at 2 until the name is free. If "a.pdf" and "a (2).pdf" exist, the
    /// result is "a (3).pdf".
    /// </summary>
    private static string UniquePath(string folder, string name, string ext)
    {
        string path = Path.Combine(folder, name + "." + ext);
        int n = 2;
        while (File.Exists(path))
        {
            path = Path.Combine(folder, $"{name} ({n}).{ext}");
            n++;
        }
        return path;
    }
    /// <summary>
    /// Below 1,024 bytes the size shows whole bytes, below 1 MiB it shows KB with one decimal, and
    /// above that MB with two. For example, 512 gives "512 B" and 1,536 gives "1.5 KB". The decimal
    /// separator follows the current culture.
    /// </summary>
    private static string FormatSize(long bytes) => bytes < 1048576 ? (bytes < 1024 ? $"{bytes} B" : $"{bytes / 1024.0:0.#} KB") : $"{bytes / 1048576.0:0.##} MB";
}
