#pragma warning disable CA1819 // Contract records retain the established generated sequence shape.
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Application.Contract;

/// <summary>A monetary amount in integer minor units (§9.1: cents) plus its ISO 4217 currency. The money value image
/// common to every module's contract — never rely on implicit major-unit defaults.</summary>
public sealed record MoneyDto(long AmountMinor, string Currency);

/// <summary>The caller-safe projection of an identity (§8.2): a caller sees who owns a resource only through this,
/// never the credential or provider subject.</summary>
public sealed record UserRefDto(string Id, string Email, string? Name);

/// <summary>The unpaginated collection image: ordered, bounded results that cannot be referenced later (§9.3.3). It is what a
/// domain returns to a query scoped to one parent.</summary>
public sealed record DataList<T>(IReadOnlyList<T> Data);

/// <summary>Project composition (§4.2.1, §5.5) reports a partial write — successes carry assigned ids, failures carry a stable code and an
/// actionable message keyed to a supplied reference key; a request-level failure rejects the whole request.</summary>
/// <param name="Accepted">Aligned to the request's entity order; null where that entity was rejected.</param>
/// <param name="Rejected">Stable code + message per rejected entity, keyed by its id.</param>
public sealed record BulkResultDto(
    IReadOnlyList<BulkAccepted> Accepted,
    IReadOnlyList<BulkRejected> Rejected);

/// <summary>See <see cref="BulkResultDto"/> — one control-plane entity that joined the graph.</summary>
public sealed record BulkAccepted(string Id);

/// <summary>See <see cref="BulkResultDto"/> — one control-plane entity that did not join the graph.</summary>
public sealed record BulkRejected(string Id, string Code, string Message);

/// <summary>The pending-state execution state (§9.18): a platform-owned action whose graph change is grouped under a control-plane editing and
/// becomes canonical only when that editing is sent to GameCast. It carries only the action's identity (Commit
/// After) and the one caller-actionable channel the contract names (Undo URL) — no credential, no internal reference.</summary>
/// <param name="Kind">Which control-plane entity is pending, e.g. a game.</param>
/// <param name="CommitAfter">The instant the pending change becomes canonical (§9.1: UTC, ISO 8601-Z to millisecond).
/// Until then the change is visible as a preview but creates no lineage, build, or deployment.</param>
/// <param name="UndoUrl">The caller-actionable channel that cancels the change before Commit After; null once no undo path is offered.</param>
public sealed record PendingStateDto(string Kind, DateTime CommitAfter, string? UndoUrl);

/// <summary>Conversions between major-unit decimal amounts and the integer minor-unit <see cref="MoneyDto"/> (§9.1).</summary>
public static class Money
{
    /// <summary>The service-domain conversion (§9.1): a caller's major-unit amount in, an integer minor-unit amount out at the
    /// service boundary. The persistence layer holds the amount as a non-negative decimal <c>Money</c>; the contract
    /// exposes integer minor units, which this produces. No currency conversion is implied.</summary>
    public static MoneyDto ToDto(decimal major, string? currency)
        => new(
            (long)Math.Round(major * 100m, MidpointRounding.AwayFromZero),
            string.IsNullOrWhiteSpace(currency) ? "USD" : currency!);

    /// <param name="major">A non-negative major-unit amount (§9.1), or null — passed null through.</param>
    public static MoneyDto? ToDtoOrNull(decimal? major, string? currency)
        => major is null ? null : ToDto(major.Value, currency);

    /// <summary>The reverse service-domain conversion (§9.1): integer minor units back to a non-negative decimal
    /// <c>Money</c>-equivalent major amount.</summary>
    public static decimal ToMajor(MoneyDto money) => money.AmountMinor / 100m;
}

/// <summary>
/// These helpers drop the sub-millisecond remainder of a tick count, where one millisecond is
/// 10,000 ticks. For example, 638000000000012345 ticks becomes 638000000000010000. ToMillisecond
/// keeps the input's Kind, so only MillisecondUtcNow guarantees a UTC value. Truncating an already
/// truncated value leaves it unchanged, so repeated calls are harmless.
/// </summary>
public static class StorageInstant
{
    /// <summary>Returns the current UTC instant rounded down to the millisecond, matching the precision PostgreSQL
    /// returns for timestamptz values written by Entity Framework Core. This avoids spurious optimistic-concurrency
    /// conflicts when a token is compared against a stored <c>StateChangedAt</c>.</summary>
    public static DateTime MillisecondUtcNow() => ToMillisecond(DateTime.UtcNow);

    /// <summary>Truncates any DateTime to millisecond precision. Used when persisting <c>StateChangedAt</c> so the stored
    /// value and the echoed token share the same precision.</summary>
    public static DateTime ToMillisecond(DateTime value) => new(ToMillisecondTicks(value.Ticks), value.Kind);

    /// <summary>Truncates a tick count to millisecond precision.</summary>
    public static long ToMillisecondTicks(long ticks) => ticks - (ticks % TimeSpan.TicksPerMillisecond);
}
