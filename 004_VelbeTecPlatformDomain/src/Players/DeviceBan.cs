namespace VelbeTec.Platform.Domain.Players;

/// <summary>A device fingerprint hash or an IP blocked from sign-in (design: <c>player-mgmt/design.md §12</c>) — env-scoped, and lifted by setting
/// <see cref="LiftedAt"/> rather than being deleted (design: <c>player-mgmt/design.md §14</c>).
///
/// Enforced at the player-gateway, not here. See <c>design.md §12.1</c>.</summary>
public class DeviceBan : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";

    /// <summary>Never the raw device identifier — the gateway hashes it before calling here (design: <c>player-mgmt/design.md §14</c>).
    /// Empty for a ban that is IP-based rather than device-based.</summary>
    public string FingerprintHash { get; set; } = string.Empty;

    /// <summary>
    /// Set for an IP ban. A ban may carry a fingerprint, an IP, or both.
    /// </summary>
    public string? Ip { get; set; }
    public string? Reason { get; set; }
    public string? ActorId { get; set; }

    /// <summary>Which player's sign-in got this ban applied — empty for a ban with no player cause.</summary>
    public string OriginatingPlayerId { get; set; } = string.Empty;

    /// <summary>Null while the ban is live.</summary>
    public DateTime? LiftedAt { get; set; }

    /// <summary>
    /// Filled in together with LiftedAt.
    /// </summary>
    public string? LiftedBy { get; set; }
}
