/*
 * The start: applies ApplicationConfiguration, checks the licence online and opens the main window
 * only when access is allowed, or when the activation or purchase dialog ends with OK. Cancelling
 * that dialog ends the program. ApplyAppIcon gives every form the icon embedded in the exe.
 */
namespace BradaVo;

internal static class Program
{
    private static Icon? appIcon;

    [STAThread]
    private static void Main(string[] args)
    {
        ApplicationConfiguration.Initialize();
        var result = LicenseService.VerifyCurrentOnlineAsync().GetAwaiter().GetResult();
        if (!result.Allowed)
        {
            // The same choice as MainForm.HandleAccessDeniedAsync: a licence that loads locally is
            // offered renewal, otherwise activation.
            using Form dialog = LicenseService.TryLoad(out _) ? new LicensePurchaseForm(result.Error) : new LicenseForm(result.Error);
            if (dialog.ShowDialog() != DialogResult.OK) return;
        }
        Application.Run(new MainForm(args));
    }

    /// <summary>
    /// Loads the embedded placeholder icon on the first call and shares it between all forms.
    /// </summary>
    public static void ApplyAppIcon(Form form)
    {
        appIcon ??= new Icon(typeof(Program).Assembly.GetManifestResourceStream("BradaVo.app.ico")!);
        form.Icon = appIcon;
    }
}
