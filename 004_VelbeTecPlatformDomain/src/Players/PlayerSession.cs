namespace VelbeTec.Platform.Domain.Players;

/// <summary>A player session (design: <c>player-mgmt/design.md §3</c>).
/// <see cref="VelbeTec.Platform.Domain.Common.Entity.Id"/> is a random, unguessable per-session value, not a credential.</summary>
public class PlayerSession : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string PlayerId { get; set; } = string.Empty;
    public string Device { get; set; } = string.Empty;
    public string Ip { get; set; } = string.Empty;
    public string? Location { get; set; }
    public string? Provider { get; set; }
    public DateTime LastActiveAt { get; set; }
    /// <summary>
    /// A session counts only while it is before ExpiresAt and RevokedAt is null. Either one ends
    /// it.
    /// </summary>
    public DateTime ExpiresAt { get; set; }
    public bool Online { get; set; }

    /// <summary>The caller-supplied, already-keyed device fingerprint hash for this session (design: <c>player-mgmt/design.md §14</c>) — never
    /// the raw fingerprint.</summary>
    public string? FingerprintHash { get; set; }

    /// <summary>
    /// Revocation is a timestamp rather than a deletion, so the session history stays readable.
    /// </summary>
    public DateTime? RevokedAt { get; set; }
}

/// <summary>A hash of one refresh token; plaintext is never persisted (design: <c>player-sso/design.md §3</c>).</summary>
public class PlayerRefreshToken : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string PlayerId { get; set; } = string.Empty;
    /// <summary>
    /// Links this token to its session, so revoking the session can revoke the tokens issued under
    /// it.
    /// </summary>
    public string SessionId { get; set; } = string.Empty;
    /// <summary>
    /// Look the token up by hashing the presented value. This field never holds the token in
    /// plaintext.
    /// </summary>
    public string TokenHash { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public DateTime? RevokedAt { get; set; }
}
