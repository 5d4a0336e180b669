namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// What the deployment's connect verifier did with a ticket — the wire outcomes of the
/// offline verifier handshake. <see cref="AdminRoomsManagement.OfferTicketAsync"/> reports an
/// ADMITTED/DECLINED answer as <see cref="TicketOfferResult.Issued"/> (the identical 200 for
/// either); the other members are the distinct non-admission cases the admin "join by name"
/// diagnostic ADDS and classifies.
/// </summary>
public enum TicketOfferOutcome
{
    /// <summary>The verifier answered the offer (admitted or declined) — 200.</summary>
    Issued,
    /// <summary>The process stopped answering offers (stale verifier secret, dead process) — 502.</summary>
    Unreachable,
    /// <summary>The connect deadline passed before the game's policy answered — 504.</summary>
    Deadline,
    /// <summary>Part 2 needs the owner's confirmed <c>player.admission</c> push, which hasn't landed yet (transient, retry) — 200 with a reason, NOT an error.</summary>
    AdmissionPending,
    /// <summary>The room's registered verifier predates the offer endpoint — 409.</summary>
    verifierLacksOfferEndpoint,
}

/// <summary>The classified outcome of a verifier offer, for the admin join diagnostic.</summary>
/// <param name="Outcome">Which case; <see cref="TicketOfferOutcome.Issued"/> when the verifier answered the offer.</param>
/// <param name="Reason">The game policy's decline reason (e.g. <c>full</c>); present for a <c>DECLINED</c> or <c>AdmissionPending</c> answer.</param>
/// <param name="Detail">A short human-readable explanation of the non-admission case.</param>
public sealed record TicketOfferResult(
    TicketOfferOutcome Outcome,
    string? Reason = null,
    string? Detail = null)
{
    /// <summary>The verifier was unreachable — nothing came back.</summary>
    public static readonly TicketOfferResult Unreachable = new(TicketOfferOutcome.Unreachable);
    /// <summary>The verifier answered the offer.</summary>
    public static readonly TicketOfferResult Issued = new(TicketOfferOutcome.Issued);
}
