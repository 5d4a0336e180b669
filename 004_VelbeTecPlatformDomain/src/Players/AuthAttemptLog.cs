namespace VelbeTec.Platform.Domain.Players;

/// <summary>Append-only, best-effort record of how a login attempt went (design: <c>player-mgmt/design.md §Phase 2</c>); never an AuthZ decision input.
///
/// Separate from <see cref="PlayerEvent"/> rather than a kind on it: that log records sensitive actions with a free-form
/// <c>actorId</c>/<c>detail</c> shape, which doesn't fit an attempt taxonomy.</summary>
public class AuthAttemptLog : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public const string ResultSuccess = "success";
    public const string ResultFailure = "failure";
    public const string ResultRejected = "rejected";

    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";

    /// <summary>One of <see cref="ResultSuccess"/>, <see cref="ResultFailure"/>, <see cref="ResultRejected"/>.</summary>
    public string Result { get; set; } = string.Empty;

    /// <summary><c>ban</c> | <c>unsupported_provider</c> | <c>unknown_provider</c> | exchange/storage failure key — never a raw provider error body.</summary>
    public string? Reason { get; set; }

    /// <summary>
    /// Nullable because a rejected attempt may fail before any provider is resolved.
    /// </summary>
    public string? Provider { get; set; }
    public string? FingerprintHash { get; set; }
    public string? PlayerId { get; set; }
    public string? Ip { get; set; }
    public string? UserAgent { get; set; }
    /// <summary>
    /// Defaults to the time the object was created. The record is append-only, so this value is
    /// never changed afterwards.
    /// </summary>
    public DateTime At { get; set; } = DateTime.UtcNow;
}
