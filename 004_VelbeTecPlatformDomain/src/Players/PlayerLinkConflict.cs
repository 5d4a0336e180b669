namespace VelbeTec.Platform.Domain.Players;

/// <summary>One card the review queue renders (design: <c>player-sso/design.md §1</c>, "Resolving a conflict").
///
/// Retries while it sits unresolved update <see cref="Occurrences"/>/<see cref="LastSeenAt"/> in place rather than writing a row per attempt.</summary>
public class PlayerLinkConflict : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public const string StatusUnresolved = "unresolved";
    public const string StatusResolved = "resolved";

    public const string ResolutionKeptBoth = "kept_both";
    public const string ResolutionUnlinked = "unlinked";
    public const string ResolutionMerged = "merged";

    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";

    public string Provider { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string PlayerId { get; set; } = string.Empty;
    /// <summary>
    /// The player who already holds the Provider and Subject identity that PlayerId tried to link.
    /// </summary>
    public string OtherPlayerId { get; set; } = string.Empty;

    public DateTime FirstSeenAt { get; set; }
    public DateTime LastSeenAt { get; set; }
    /// <summary>
    /// Incremented on each retry while the conflict is unresolved, so repeated attempts share one
    /// row.
    /// </summary>
    public int Occurrences { get; set; }

    public DateTime? ResolvedAt { get; set; }
    /// <summary>
    /// One of the Resolution* constants; null while Status is unresolved.
    /// </summary>
    public string? Resolution { get; set; }
    public string? ResolvedBy { get; set; }
    public string? ResolutionNote { get; set; }
}
