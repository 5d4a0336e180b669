namespace VelbeTec.Platform.Application.Matchmaking.Placement;

/// <summary>
/// What a follower should do about the terminal event the driver just waited for, and about the
/// wait itself -- so the follower branches on the type instead of re-deriving the correlation rule.
/// </summary>
public abstract record MatchResolution
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so Matched, Terminal and
    /// Searching form a closed set a switch can cover.
    /// </summary>
    private MatchResolution() { }

    /// <summary>Your request arrived in a reserved lobby -- here are the peers.</summary>
    public sealed record Matched(ReservationResult Reservation) : MatchResolution;

    /// <summary>
    /// No reservation. This is the ONLY resolution carrying a <see cref="PlacementOnTimeout"/>;
    /// keeping the member off <see cref="Matched"/> and <see cref="Searching"/> makes "private
    /// terminal metadata rode a shared signal" unrepresentable rather than conventionally avoided.
    /// </summary>
    public sealed record Terminal(PlacementOnTimeout Outcome) : MatchResolution;

    /// <summary>Not terminal yet: wait again, then ask the pair. No terminal arrived.</summary>
    public sealed record Searching(int RetryAfterMs) : MatchResolution;
}
