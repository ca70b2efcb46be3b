using System.Reflection;
using System.Text;

namespace BradaVo.Tests;

/// <summary>
/// Runs against the licence server's stand-in (stubs/license-server.py), which refuses everything;
/// BRADAVO_LICENSE_SERVER points at it. No test makes a key that the program accepts.
/// </summary>
public class LicenseServiceTests : IDisposable
{
    private static readonly string KeyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BradaVo", "license.key");
    private readonly string? savedKey = File.Exists(KeyPath) ? File.ReadAllText(KeyPath) : null;

    public LicenseServiceTests()
    {
        if (File.Exists(KeyPath)) File.Delete(KeyPath);
    }

    public void Dispose()
    {
        if (savedKey is not null) File.WriteAllText(KeyPath, savedKey);
        else if (File.Exists(KeyPath)) File.Delete(KeyPath);
    }

    private static void StoreKey(string key)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(KeyPath)!);
        File.WriteAllText(KeyPath, key);
    }

    /// <summary>Runs a check with the licence server's address pointing at a closed port.</summary>
    private static async Task<LicenseResult> WithNoServer(Func<Task<LicenseResult>> check)
    {
        var server = Environment.GetEnvironmentVariable("BRADAVO_LICENSE_SERVER");
        Environment.SetEnvironmentVariable("BRADAVO_LICENSE_SERVER", "http://127.0.0.1:1/");
        try { return await check(); }
        finally { Environment.SetEnvironmentVariable("BRADAVO_LICENSE_SERVER", server); }
    }

    [Fact]
    public async Task EmptyKey_IsRefusedWithoutAskingTheServer()
    {
        var result = await WithNoServer(() => LicenseService.ActivateOnlineAsync("  \r\n "));

        Assert.False(result.Allowed);
        Assert.Equal("Lütfen lisans anahtarınızı girin.", result.Error);
    }

    [Fact]
    public async Task ServerRefusals_AreReportedAndStoreNothing()
    {
        var activation = await LicenseService.ActivateOnlineAsync("bm90LWEta2V5");
        var trial = await LicenseService.StartTrialOnlineAsync();
        var current = await LicenseService.VerifyCurrentOnlineAsync();

        Assert.False(activation.Allowed);
        Assert.Equal("Bu lisans anahtarı tanınmıyor.", activation.Error);
        Assert.False(trial.Allowed);
        Assert.Equal("Bu bilgisayarın 1 günlük deneme hakkı daha önce kullanılmış.", trial.Error);
        Assert.False(current.Allowed);
        Assert.Equal("Bu bilgisayar için etkin bir deneme veya lisans yok.", current.Error);
        Assert.Same(current, LicenseService.LastOnlineResult);
        Assert.False(LicenseService.TrialMode);
        Assert.Null(LicenseService.StoredToken());
        Assert.False((await LicenseService.VerifyStoredOnlineAsync()).Allowed);
    }

    [Fact]
    public async Task StoredKey_IsSentToTheServerForVerification()
    {
        StoreKey("c3RvcmVkLWtleQ==");

        var stored = await LicenseService.VerifyStoredOnlineAsync();
        var current = await LicenseService.VerifyCurrentOnlineAsync();

        Assert.Equal("Kayıtlı lisans sunucuda bulunamadı veya süresi dolmuş.", stored.Error);
        Assert.Equal(stored.Error, current.Error);
        Assert.False(current.Allowed);
    }

    [Fact]
    public async Task UnreachableServer_IsARefusal()
    {
        var result = await WithNoServer(LicenseService.StartTrialOnlineAsync);

        Assert.False(result.Allowed);
        Assert.StartsWith("Lisans sunucusuna ulaşılamadı", result.Error);
    }

    [Fact]
    public void TryLoad_RefusesKeysForAnotherMachineAndKeysThatDoNotDecode()
    {
        StoreKey(Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"Product\":\"BradaVo\",\"Customer\":\"Başka\",\"MachineId\":\"0000-0000-0000-0000\",\"ExpiresUtc\":\"2099-01-01T00:00:00Z\",\"LicenseId\":\"L1\"}")));
        Assert.False(LicenseService.TryLoad(out var other));
        Assert.Null(other);

        StoreKey("bu bir anahtar değil");
        Assert.False(LicenseService.TryLoad(out _));
        StoreKey(Convert.ToBase64String(Encoding.UTF8.GetBytes("[1,2]")));
        Assert.False(LicenseService.TryLoad(out _));
    }

    [Fact]
    public void Start_ShowsTheActivationDialogAndEndsWhenItIsCancelled()
    {
        var main = typeof(LicenseService).Assembly.GetType("BradaVo.Program")!.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic)!;

        var dialogs = TestFiles.ClosingDialogs(() => main.Invoke(null, [new string[0]]));

        var dialog = Assert.Single(dialogs);
        Assert.Contains("Lisans Aktivasyonu", dialog);
        Assert.Contains("Bu bilgisayar için etkin bir deneme veya lisans yok.", dialog);
        Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is MainForm);
    }
}
