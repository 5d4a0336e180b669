namespace VelbeTec.Platform.Domain.Players;

/// <summary>
/// A game player scoped to one project and env. Merge, delete and ban are recorded through Status,
/// not by removing the row.
/// </summary>
public class Player : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public const string KindAnonymous = "anonymous";
    public const string KindRegistered = "registered";

    public const string StatusActive = "active";
    public const string StatusSuspended = "suspended";
    public const string StatusMerged = "merged";
    public const string StatusDeleted = "deleted";
    public const string StatusBanned = "banned";

    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string Name { get; set; } = string.Empty;
    public string? Email { get; set; }
    /// <summary>
    /// One of the Status* constants; merged also needs MergedIntoPlayerId set.
    /// </summary>
    public string Status { get; set; } = StatusActive;

    /// <summary>Anonymous players are the baseline; graduate to "registered" when the game calls an auth op (design: <c>player-mgmt/design.md §1</c>).</summary>
    public string Kind { get; set; } = KindAnonymous;

    /// <summary>Providers linked to this player, e.g. ["google","steam"].</summary>
    public List<string> Sso { get; set; } = [];

    /// <summary>
    /// Set when the object is constructed. Code that loads a stored row must overwrite it, or the
    /// current time will show instead of the real join date.
    /// </summary>
    public DateTime Joined { get; set; } = DateTime.UtcNow;
    public string? Country { get; set; }
    public string? LastIp { get; set; }
    public DateTime? LastSeen { get; set; }
    /// <summary>
    /// Null when no moderation action is recorded.
    /// </summary>
    public PlayerModeration? Moderation { get; set; }

    /// <summary>Denormalised from <see cref="PlayerSession.FingerprintHash"/> — the device-ban UI reads this;
    /// null until the first sign-in that carries a fingerprint. Only ever the keyed hash the caller supplies.</summary>
    public string? LastFingerprintHash { get; set; }

    /// <summary>Set only when <see cref="Status"/> is <see cref="StatusMerged"/> (design: <c>player-mgmt/design.md §15</c>).</summary>
    public string? MergedIntoPlayerId { get; set; }

    /// <summary>
    /// Set together with MergedIntoPlayerId.
    /// </summary>
    public DateTime? MergedAt { get; set; }
}

public class PlayerModeration
{
    /// <summary>
    /// Records why the action was taken; ActorId is null when no actor is recorded.
    /// </summary>
    public string Reason { get; set; } = string.Empty;
    public string? ActorId { get; set; }
    public DateTime At { get; set; }
}
