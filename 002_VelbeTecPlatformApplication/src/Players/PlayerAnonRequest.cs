/*
 * Carries an optional fingerprint and display name, both null when omitted.
 */
namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerAnonRequest(PlayerFingerprint? Fingerprint = null,
                                       string? DisplayName = null);
