/*
 * The licence gate. Whether a key or a trial gives access is the licence server's to judge: every
 * check asks it online, and a server that can't be reached, or an answer that can't be read, is a
 * refusal. The server takes a JSON object (action, product, machine, license) by POST and answers
 * one (allowed, message, expires, trial). A key is the base64 of its LicensePayload's JSON and is
 * stored for this user only after the server allows it.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BradaVo;

/// <summary>
/// The answer of one check: Error is the message the dialogs show, ExpiresUtc the access's end.
/// </summary>
internal sealed record LicenseResult(bool Allowed, string Error, DateTime? ExpiresUtc);

internal static class LicenseService
{
    private const string Product = "BradaVo";
    private static readonly string TokenPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BradaVo", "license.key");
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

    /// <summary>
    /// BRADAVO_LICENSE_SERVER points the program at another licence server, such as the stand-in
    /// in stubs/.
    /// </summary>
    private static string ServerUrl => Environment.GetEnvironmentVariable("BRADAVO_LICENSE_SERVER") is { Length: > 0 } url ? url : "https://bradavo.example/license-api.php";

    /// <summary>
    /// Four groups of four hex digits taken from a hash of the computer's name.
    /// </summary>
    public static string MachineId { get; } = ComputeMachineId();
    public static LicenseResult? LastOnlineResult { get; private set; }
    public static bool TrialMode { get; private set; }

    private static string ComputeMachineId()
    {
        using var sha = SHA256.Create();
        var hex = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant())), 0, 8).Replace("-", string.Empty);
        return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 4, 4)));
    }

    public static string? StoredToken() => File.Exists(TokenPath) && File.ReadAllText(TokenPath).Trim() is { Length: > 0 } token ? token : null;

    /// <summary>
    /// Decodes the stored key without judging its expiry, so that an expired licence is still
    /// offered renewal; a key for another product or machine does not load.
    /// </summary>
    public static bool TryLoad(out LicensePayload? payload)
    {
        payload = null;
        if (StoredToken() is not { } token) return false;
        try { payload = JsonConvert.DeserializeObject<LicensePayload>(Encoding.UTF8.GetString(Convert.FromBase64String(token))); }
        catch (Exception ex) when (ex is FormatException or JsonException) { return false; }
        if (payload is not null && payload.Product == Product && payload.MachineId == MachineId) return true;
        payload = null;
        return false;
    }

    public static Task<LicenseResult> ActivateOnlineAsync(string key)
    {
        key = key.Trim();
        if (key.Length == 0) return Task.FromResult(new LicenseResult(false, "Lütfen lisans anahtarınızı girin.", null));
        return CallAsync("activate", key);
    }

    public static Task<LicenseResult> StartTrialOnlineAsync() => CallAsync("trial-start", null);

    public static Task<LicenseResult> VerifyStoredOnlineAsync() =>
        StoredToken() is { } token ? CallAsync("verify", token) : Task.FromResult(new LicenseResult(false, "Bu bilgisayarda kayıtlı lisans bulunamadı.", null));

    /// <summary>
    /// The stored key when there is one, else this machine's trial.
    /// </summary>
    public static Task<LicenseResult> VerifyCurrentOnlineAsync() => StoredToken() is { } token ? CallAsync("verify", token) : CallAsync("trial-check", null);

    private static async Task<LicenseResult> CallAsync(string action, string? key)
    {
        var request = new JObject { ["action"] = action, ["product"] = Product, ["machine"] = MachineId, ["license"] = key };
        string body;
        try
        {
            using var content = new StringContent(request.ToString(Formatting.None), Encoding.UTF8, "application/json");
            using var response = await Http.PostAsync(ServerUrl, content).ConfigureAwait(false);
            body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return Record(new LicenseResult(false, "Lisans sunucusuna ulaşılamadı: " + ex.Message, null), false);
        }
        try
        {
            var answer = JObject.Parse(body);
            bool allowed = (bool?)answer["allowed"] ?? false;
            var result = new LicenseResult(allowed, (string?)answer["message"] ?? string.Empty, ((DateTime?)answer["expires"])?.ToUniversalTime());
            // Only a key that the server allows is kept.
            if (allowed && action == "activate")
            {
                Directory.CreateDirectory(Path.GetDirectoryName(TokenPath)!);
                File.WriteAllText(TokenPath, key);
            }
            return Record(result, allowed && ((bool?)answer["trial"] ?? false));
        }
        catch (Exception ex) when (ex is JsonException or FormatException or InvalidCastException or ArgumentException)
        {
            return Record(new LicenseResult(false, "Lisans sunucusunun yanıtı okunamadı.", null), false);
        }
    }

    private static LicenseResult Record(LicenseResult result, bool trial)
    {
        LastOnlineResult = result;
        TrialMode = trial;
        return result;
    }
}
