/*
 * Immutable record describing one authentication attempt: its outcome, reason, provider,
 * fingerprint hash, player, client IP, user agent and timestamp.
 */
namespace VelbeTec.Platform.Application.Players;

public sealed record AuthAttemptDto(string Id, string ProjectId, string Env, string Result, string Reason, string Provider,
                               string FingerprintHash, string PlayerId, string Ip, string UserAgent,
                               DateTime At);
