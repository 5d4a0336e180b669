/*
 * Requires provider and token; the four other fields default to null when omitted.
 */
namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerLoginRequest(string Provider, string ProviderToken, PlayerFingerprint? Fingerprint = null, string? Mode = null, string? Nonce = null, string? DisplayName = null);
