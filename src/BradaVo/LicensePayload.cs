/*
 * Licence record: bound machine, UTC expiry, licence id, device limit defaulting to one.
 */
namespace BradaVo;

internal sealed record LicensePayload(string Product, string Customer, string MachineId, DateTime ExpiresUtc, string LicenseId, int MaxDevices = 1);
