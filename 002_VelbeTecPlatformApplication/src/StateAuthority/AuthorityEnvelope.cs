namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>Durable, transport-neutral envelope fields for a durable adjudicated submit (SA-001, §8.1.S10).
/// Carried on submits that need an authority idempotency/precondition boundary: the unresponsive/SetState
/// entity paths, and Order (whose seller customer codegen is the only printer that threads an expectation).
/// SA-055 closed the probe #7 printer gaps — the account/social codegen now carries the expectction
/// (<c>ExpectedReceiptRevision</c> on an idempotent OpenEntity, <c>ExpectedRevision</c> on entity
/// TransitionState/Set) — so the bare opens, TransitionState/Set, and CreateShop run through this same
/// boundary. The session asserts its cached epoch equals <see cref="Epoch"/>
/// (Conflict → <c>authority_epoch_mismatch</c>) and binds <see cref="OperationId"/> to the body hash, so
/// the owner dedups/sequences on the (auth, operation) key instead of blindly accepting an epoch-current
/// retry. <see cref="RetrySession"/> discriminates distinct first tries (a fresh session resets TTL/terminal
/// idempotency); <c>RetryExecutor</c> keeps one stable operation_id + one session across its bounded
/// budget. Omit both id and session to carry the legacy epoch-only guard only (infra/pressure-neutral,
/// SA-037). A replayed/ambiguous mutation reuses its operation_id but MUST NOT also reuse an omitted
/// retry_session, or live-session convergence would key it as a new waiter.
/// The codec names <see cref="Epoch"/> without a wire id so a future <c>MutationSubmitted</c>/MESSAGE
/// frame id can own it (§8.1.S25.E) with no codec change.</summary>
public sealed record AuthorityEnvelope(
    string Epoch,
    string? RetrySession = null,
    Guid OperationId = default,
    long? ExpectedRevision = null);
