/*
 * Two dialogs that unlock the app, both calling LicenseService and reporting success only as
 * DialogResult.OK followed by Close. LicenseForm shows the read-only machine id with a copy
 * button, takes a pasted licence key, and either activates that key online or starts an online
 * trial. LicensePurchaseForm reads the stored licence once when built, opens the browser payment
 * page for a 1, 3 or 12 month plan, and then re-verifies the stored licence online. It can also
 * open LicenseForm as a child and passes the child's OK up as its own, so callers of either dialog
 * need only check for OK.
 */
namespace BradaVo;

internal sealed class LicenseForm : Form
{
    /// <summary>
    /// Kept as a field so the activate handler reads whatever key is in the box at click time;
    /// multiline with a scrollbar so long pasted keys stay readable.
    /// </summary>
    private readonly TextBox token = new() { Multiline = true, ScrollBars = ScrollBars.Vertical };

    public LicenseForm(string? message = null)
    {
        Program.ApplyAppIcon(this);
        Text = "BradaVo - Lisans Aktivasyonu"; Size = new Size(620, 430); StartPosition = FormStartPosition.CenterScreen; BackColor = Color.FromArgb(17, 24, 39); ForeColor = Color.White; Font = new Font("Segoe UI", 10F); FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false;
        var title = new Label { Text = "BradaVo'yu etkinleştirin", Font = new Font("Segoe UI Semibold", 20F), AutoSize = true, Location = new Point(28, 25) };
        // A null or whitespace message falls back to the default prompt; AutoEllipsis cuts longer
        // messages to fit the single 24-pixel line.
        var info = new Label { Text = string.IsNullOrWhiteSpace(message) ? "Lisans kodunuzu girin veya bu bilgisayarda 1 günlük demoyu başlatın." : message, AutoEllipsis = true, Size = new Size(548, 24), ForeColor = Color.FromArgb(156, 163, 175), Location = new Point(31, 70) };
        var machine = new TextBox { Text = LicenseService.MachineId, ReadOnly = true, Location = new Point(32, 102), Size = new Size(430, 32), BackColor = Color.FromArgb(31, 41, 55), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
        // The caption stays "Kopyalandı" after the first click and is never reset.
        var copy = Button("Kopyala", new Point(474, 100), 105); copy.Click += (_, _) => { Clipboard.SetText(machine.Text); copy.Text = "Kopyalandı"; };
        var keyLabel = new Label { Text = "Lisans anahtarı", AutoSize = true, Location = new Point(31, 157) };
        token.Location=new Point(32,184);token.Size=new Size(547,105);token.BackColor=Color.FromArgb(31,41,55);token.ForeColor=Color.White;token.BorderStyle=BorderStyle.FixedSingle;
        var trial = Button("1 Gün Ücretsiz Dene", new Point(32, 315), 245); trial.BackColor = Color.FromArgb(13, 148, 136);
        var activate = Button("Lisansı etkinleştir", new Point(369, 315), 210); activate.BackColor = Color.FromArgb(37, 99, 235);
        // The button is disabled for the whole await so a second click can't start another trial;
        // on failure the error is shown and both the enabled state and the original caption are
        // restored.
        trial.Click += async (_, _) => { trial.Enabled = false; trial.Text = "Demo başlatılıyor..."; var r = await LicenseService.StartTrialOnlineAsync(); if (r.Allowed) { DialogResult = DialogResult.OK; Close(); } else { MessageBox.Show(r.Error, "Demo kullanılamıyor", MessageBoxButtons.OK, MessageBoxIcon.Warning); trial.Enabled = true; trial.Text = "1 Gün Ücretsiz Dene"; } };
        // Passes token.Text unchanged to ActivateOnlineAsync and follows the same disable, await,
        // then close or restore pattern as the trial button.
        activate.Click += async (_, _) => { activate.Enabled = false; activate.Text = "Doğrulanıyor..."; var r = await LicenseService.ActivateOnlineAsync(token.Text); if (r.Allowed) { DialogResult = DialogResult.OK; Close(); } else { MessageBox.Show(r.Error, "Aktivasyon başarısız", MessageBoxButtons.OK, MessageBoxIcon.Warning); activate.Enabled = true; activate.Text = "Lisansı etkinleştir"; } };
        Controls.AddRange(new Control[] { title, info, machine, copy, keyLabel, token, trial, activate });
        // Because the key box leaves AcceptsReturn off, pressing Enter there also triggers
        // activation instead of adding a new line.
        AcceptButton = activate;
    }
    private static Button Button(string text, Point location, int width) { return new Button { Text = text, Location = location, Size = new Size(width, 36), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(55, 65, 81), ForeColor = Color.White, Cursor = Cursors.Hand }; }
}

internal sealed class LicensePurchaseForm : Form
{
    /// <summary>
    /// Read once in the constructor and never refreshed; a key entered later through the child
    /// LicenseForm does not update it, but that child's OK closes this form anyway.
    /// </summary>
    private readonly string token;
    private readonly Label state = new();
    private readonly Button check = new();

    public LicensePurchaseForm(string? reason)
    {
        Program.ApplyAppIcon(this);
        // A missing stored licence becomes an empty string, which OpenPayment treats as no
        // licence.
        token = LicenseService.StoredToken() ?? string.Empty;
        Text = "BradaVo - Lisans Satın Al / Uzat";
        Size = new Size(650, 470); StartPosition = FormStartPosition.CenterScreen; FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false; BackColor = Color.FromArgb(245, 248, 251); Font = new Font("Segoe UI", 10F); ForeColor=Color.FromArgb(31,49,78);

        var header = new Panel { Dock=DockStyle.Top,Height=105,BackColor=Color.FromArgb(13,148,136)};
        header.Controls.Add(new Label { Text="Lisansınızı etkinleştirin",AutoSize=true,Font=new Font("Segoe UI Semibold",21F),ForeColor=Color.White,Location=new Point(28,21)});
        header.Controls.Add(new Label { Text="Satın alın veya mevcut lisansınızın süresini uzatın",AutoSize=true,ForeColor=Color.FromArgb(220,255,250),Location=new Point(31,64)});
        Controls.Add(header);
        // This one label is reused for the opening reason, the payment-opened notice and
        // verification errors, shown red at first and teal after the payment page opens.
        state.Text=reason; state.SetBounds(30,125,570,48); state.ForeColor=Color.FromArgb(185,28,28); Controls.Add(state);
        Controls.Add(new Label{Text="Paket seçin",AutoSize=true,Font=new Font("Segoe UI Semibold",12F),Location=new Point(30,184)});

        // Each package hands a fixed month count ("1", "3" or "12") to OpenPayment, which puts it
        // into the query string as is.
        var m1 = Package("1 Aylık\n299 TL",30,220); m1.Click += (_,_) => OpenPayment("1");
        var m3 = Package("3 Aylık\n799 TL",225,220); m3.Click += (_,_) => OpenPayment("3");
        var m12 = Package("1 Yıllık\n2.399 TL",420,220); m12.Click += (_,_) => OpenPayment("12");
        Controls.AddRange(new Control[]{m1,m3,m12});
        check.Text="Ödemeyi kontrol et"; check.SetBounds(350,345,250,42); check.FlatStyle=FlatStyle.Flat; check.BackColor=Color.FromArgb(37,99,235); check.ForeColor=Color.White;
        check.Click += async (_,_)=>await CheckAsync(); Controls.Add(check);
        var newLicense=new Button{Text="Yeni lisans kodu gir",Location=new Point(30,345),Size=new Size(230,42),FlatStyle=FlatStyle.Flat,BackColor=Color.White};
        // The child is shown modally with this form as owner and disposed by the using; only its
        // OK result closes this form as OK.
        newLicense.Click += (_,_)=>{using var form=new LicenseForm(); if(form.ShowDialog(this)==DialogResult.OK){DialogResult=DialogResult.OK;Close();}};
        Controls.Add(newLicense);
        Controls.Add(new Label{Text="Ödeme PayTR güvenli ödeme sayfasında tamamlanır. Kart bilgileri BradaVo tarafından saklanmaz.",AutoSize=true,ForeColor=Color.FromArgb(100,116,139),Location=new Point(31,410)});
    }

    private static Button Package(string text,int x,int y)=>new Button{Text=text,Location=new Point(x,y),Size=new Size(175,92),FlatStyle=FlatStyle.Flat,BackColor=Color.White,ForeColor=Color.FromArgb(13,148,136),Font=new Font("Segoe UI Semibold",13F),Cursor=Cursors.Hand};

    private void OpenPayment(string months)
    {
        // A payment link always carries a licence, so an empty or whitespace token stops here with
        // a prompt and no page opens.
        if (string.IsNullOrWhiteSpace(token)) { MessageBox.Show("Önce mevcut lisans kodunu veya yeni lisans kodunu girin."); return; }
        // Machine id and licence are URL-escaped so characters such as + or & in a key can't break
        // the query; months needs no escaping because it comes only from the fixed button values.
        string url="https://bradavo.example/license-payment.php?months="+months+"&machine="+Uri.EscapeDataString(LicenseService.MachineId)+"&license="+Uri.EscapeDataString(token);
        // MainForm.OpenUrl opens the page in the default browser.
        MainForm.OpenUrl(url);state.Text="Ödeme sayfası açıldı. Ödeme tamamlanınca 'Ödemeyi kontrol et' düğmesine basın.";state.ForeColor=Color.FromArgb(13,116,144);
    }
    /// <summary>
    /// Verifies the licence stored by LicenseService rather than the token field; on failure the
    /// error goes into the state label, keeping that label's current color.
    /// </summary>
    private async Task CheckAsync(){check.Enabled=false;check.Text="Kontrol ediliyor...";var r=await LicenseService.VerifyStoredOnlineAsync();if(r.Allowed){DialogResult=DialogResult.OK;Close();return;}state.Text=r.Error;check.Enabled=true;check.Text="Ödemeyi kontrol et";}
}
