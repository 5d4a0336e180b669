using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.StateAuthority;

public sealed record OwnershipTuple(string Owner, long Generation, long RenewalSequence, bool Released);

/// <summary>
/// Records compare by value: two grants are equal only when domain, owner, generation and epoch all
/// match. The same owner name under a different generation or epoch is therefore a different grant.
/// </summary>
public sealed record AuthorityGrant(string Domain, string Owner, long Generation, string Epoch);

/// <summary>
/// Runs storage of <i>authoritative</i> state — an operation a client already waited on for a
/// successful response, where losing the result entirely is worse than answering under
/// uncertainty (fencing_and_liveness.md's own Consequence). Unlike
/// <see cref="EntityTransactionExecutor"/> and the change-log/reporting workers, which every
/// client infers outcomes from through a monotonic frontier and so deliberately drop rather than
/// block on a held fence, this service must not silently abandon the operation. A work item that
/// resolves but loses ownership mid-commit is answered with a typed, retryable
/// <see cref="StateAuthorityFencedException"/>; one whose store becomes unreachable before a
/// conclusion exists is answered as a distinct, retryable
/// <see cref="StateAuthorityCommitUnknownException"/>, reconciled by the deterministic
/// operation marker's atomic stored-vs-conflicting classification, never
/// blind new creation. Both preserve the acquired edge and the caller's envelope, so a retry
/// under the same marker reconciles an outcome that already landed, and with the same
/// idempotency key recovers an accepted mutation without changing its envelope.
/// <para>
/// No path through the authority's own implementation changes <i>which</i> proven owner acts
/// within one <see cref="RunAsync"/> body, so an entity operation's identity is fixed by its own
/// payload rather than by whatever an independently-timed watchtower write may or may not have
/// landed concurrently (fencing_and_liveness.md's watchtower race).
/// </para>
/// </summary>
public interface IFencedPersistence
{
    Task<T> RunAsync<T>(
        AuthorityGrant grant,
        Func<CancellationToken, Task<T>> work,
        CancellationToken ct);

    /// <summary>
    /// Runs <paramref name="work"/> fenced by <paramref name="grant"/> and reserves
    /// <paramref name="marker"/> against the same authoritative port the work targets before it
    /// is committable work (transaction.md's Indeterminate Updates + post-timeout reconciliation
    /// rule). A stored marker under the same entity/id/operation kind/structured payload properties
    /// replays the read result or transaction projection, never redoing the mutation; the same
    /// key with another payload, another marker for the same target, or a sibling operation
    /// holding a higher fencing conflict, and an exclusive state another caller's exclusive write
    /// has since moved beyond the caller's own <c>currentRevision</c> basis, is rejected rather
    /// than applied. A marker that lands durably always carries the outcome its own operation
    /// independently would have committed: replaying one whose work genuinely rejected first
    /// compensates its own durable side effects before the same marker is reused, so a stable
    /// rejection is never also the permanent answer to that marker. The default
    /// discards the marker and defers to <see cref="RunAsync"/>, which is correct only for a port
    /// with no authoritative side table to record one against (the environment's own authority);
    /// every persistent port overrides this with its side-table implementation.
    /// </summary>
    async Task<MarkedCommit<T>> RunMarkedAsync<T>(
        AuthorityGrant grant,
        OperationMarker marker,
        Func<CancellationToken, Task<T>> work,
        CancellationToken ct)
        => new(await RunAsync(grant, work, ct), null);
}

/// <summary>
/// Thrown when the project's epoch advances before a mutation could commit — its effects must be
/// abandoned, never written (fencing_and_liveness.md's Fencing proof). <see cref="Grant"/> rides
/// along so the caller can rebuild its envelope against the replacement epoch.
/// </summary>
public sealed class StateAuthorityFencedException : InvalidOperationException
{
    public AuthorityGrant Grant { get; }
}

/// <summary>
/// The state base was unreachable <i>at the moment a deterministic operation marker was about
/// to be written</i> (fencing_and_liveness.md § Liveness) — distinct from
/// <see cref="AuthorityBaseUnavailableException"/>, which validation- and outcome-time failures
/// also raise.
/// </summary>
public sealed class StateAuthorityCommitUnknownException : InvalidOperationException
{
    public AuthorityGrant Grant { get; }
}

/// <summary>
/// Every platform:state-authority contract code in one place: numeric codes 32001–32114,
/// stable <c>snake_case</c> problem codes, platform-owned messages, mechanical classification
/// (server impact, programmer action), and the authority's own valid operation values. <see
/// cref="ToDomainException"/> is the facade's one outward mapping point — handlers abort with this
/// <see cref="DomainException"/> and the single ProblemDetails writer renders it, never a
/// per-package wire translator.
/// </summary>
public static class AuthorityWire
{
    /// <summary>
    /// Outward constants. The three envelope-level codes sit below the 32101–32114 rejection range
    /// in the table that follows, so new codes must not reuse either block.
    /// </summary>
    public const string Capability = "authoritative_state_v1";
    public const int NotEnabled = 32001;
    public const int AuthorityRequired = 32002;
    public const int InvalidEnvelope = 32003;

    /// <summary>
    /// The one source for each rejection's wire reason and numeric code. Reason and Code index it
    /// directly, so a rejection value without an entry throws KeyNotFoundException. Codes and
    /// reasons are kept unique by hand.
    /// </summary>
    private static readonly IReadOnlyDictionary<AuthorityRejection, (string Reason, int Code)> Rejections = new Dictionary<AuthorityRejection, (string Reason, int Code)>
    {
        // Wire reasons do not always follow enum names (PayloadMismatch is
        // "operation_payload_mismatch", Unavailable is "authority_unavailable"). Read them from
        // this table, never derive them from the enum.
        [AuthorityRejection.EpochMismatch] = ("epoch_mismatch", 32101),
        [AuthorityRejection.RevisionConflict] = ("revision_conflict", 32102),
        [AuthorityRejection.RetrySessionExpired] = ("retry_session_expired", 32103),
        [AuthorityRejection.RetrySessionInvalid] = ("retry_session_invalid", 32104),
        [AuthorityRejection.PayloadMismatch] = ("operation_payload_mismatch", 32105),
        [AuthorityRejection.Capacity] = ("capacity", 32106),
        [AuthorityRejection.BaseUnavailable] = ("base_unavailable", 32107),
        [AuthorityRejection.Validation] = ("validation", 32108),
        [AuthorityRejection.AccessDenied] = ("access_denied", 32109),
        [AuthorityRejection.NotFound] = ("not_found", 32110),
        [AuthorityRejection.Unavailable] = ("authority_unavailable", 32111),
        [AuthorityRejection.UnsupportedOperation] = ("unsupported_operation", 32112),
        [AuthorityRejection.AlreadyExists] = ("already_exists", 32113),
        [AuthorityRejection.ScopeViolation] = ("scope_violation", 32114),
    };

    /// <summary>
    /// Copies the keys into a new list on every access, so callers cannot change the table through
    /// it.
    /// </summary>
    public static IReadOnlyCollection<AuthorityRejection> AllRejections => Rejections.Keys.ToList();

    public static string Reason(AuthorityRejection rejection) => Rejections[rejection].Reason;
    public static int Code(AuthorityRejection rejection) => Rejections[rejection].Code;

    /// <summary>
    /// Only Accepted and Pending have their own spelling. Every other value, including one added
    /// later, is written as "rejected".
    /// </summary>
    public static string Outcome(AuthorityOutcome outcome) => outcome switch
    {
        AuthorityOutcome.Accepted => "accepted",
        AuthorityOutcome.Pending => "pending",
        _ => "rejected",
    };

    /// <summary>
    /// Parses the <c>op</c> spelling: <c>upsert</c>, <c>create</c>, <c>patch</c>, <c>increment</c>
    /// or <c>delete</c>, case-insensitively. Missing or empty <c>op</c> is an <c>upsert</c>.
    /// Any other value is refused as
    /// <see cref="AuthorityRejection.UnsupportedOperation"/> before identity resolution.
    /// </summary>
    public static bool TryParseOperation(string? op, out AuthorityOperationKind kind)
    {
        // Trim plus invariant lowering means " Patch " parses as patch, independent of the current
        // culture's casing rules. A null op stays null through the conditional access.
        switch (op?.Trim().ToLowerInvariant())
        {
            // Null, empty and whitespace-only input (which trims to empty) all default to upsert.
            case null or "" or "upsert": kind = AuthorityOperationKind.Upsert; return true;
            case "create": kind = AuthorityOperationKind.Create; return true;
            case "patch": kind = AuthorityOperationKind.Patch; return true;
            case "increment": kind = AuthorityOperationKind.Increment; return true;
            case "delete": kind = AuthorityOperationKind.Delete; return true;
            // The out value is the enum's default only to satisfy definite assignment; callers
            // must branch on the return value, never on kind.
            default: kind = default; return false;
        }
    }

    /// <summary>Absent <paramref name="text"/> is a create (<c>null</c>); otherwise a strict, non-negative decimal.</summary>
    public static bool TryParseRevision(string? text, out long? revision)
    {
        // Assigned first so every return path leaves the out parameter set.
        revision = null;
        // Null or "" means a create and succeeds with a null revision. A whitespace-only string is
        // not empty here and falls through to the strict parse, which refuses it.
        if (string.IsNullOrEmpty(text)) return true;
        // NumberStyles.None accepts digits only, so "+5", " 5", "1,000" and "5.0" fail, while
        // "007" parses as 7. A value above long.MaxValue fails rather than wrapping.
        if (!long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var value) || value < 0) return false;
        // Zero is a valid revision and stays distinct from null, which means create.
        revision = value;
        return true;
    }

    /// <summary>
    /// The authority's <see cref="DomainException"/> answer for a rejected outcome: a
    /// handler-detected rejection maps to a fixed status, a stable problem code and a
    /// platform-owned message plus the rejection's own detail; anything else is reported as a
    /// retryable, unavailable state authority.
    /// </summary>
    public static DomainException ToDomainException(AuthorityResult result)
    {
        // Fallback text for any branch that uses detail; the NotFound branch ignores it.
        var detail = result.Detail ?? "The state authority refused the mutation.";
        // Validation with a non-empty error list becomes 422 (problem code defaulting to
        // "validation_failed"); with a null or empty list it becomes a plain bad request. Capacity
        // and every unlisted rejection (epoch mismatch, retry session, payload mismatch, base
        // unavailable, unavailable) answer 503 with a one-second Retry-After.
        return result.Rejection switch
        {
            AuthorityRejection.NotFound => DomainException.NotFound("Record"),
            AuthorityRejection.Validation => result.Errors is { Count: > 0 } errors
                ? new DomainException(422, result.ProblemCode ?? "validation_failed", "Unprocessable entity", detail, errors)
                : DomainException.BadRequest(detail),
            AuthorityRejection.AccessDenied => DomainException.ActingPlayerRequired(detail),
            AuthorityRejection.ScopeViolation => new DomainException(403, "authority_scope_violation", "Forbidden", detail, null),
            AuthorityRejection.RevisionConflict => new DomainException(409, "authority_revision_conflict", "Conflict", detail, null),
            AuthorityRejection.AlreadyExists => DomainException.Conflict("conflict", detail),
            AuthorityRejection.UnsupportedOperation => new DomainException(409, "authority_unsupported_operation", "Unsupported by the state authority", detail, null),
            AuthorityRejection.Capacity => new DomainException(503, "authority_capacity", "State authority at capacity", detail, null) { RetryAfterSeconds = 1 },
            _ => new DomainException(503, "authority_unavailable", "State authority unavailable", detail, null) { RetryAfterSeconds = 1 },
        };
    }
}
