using VelbeTec.Platform.Application.Common;
namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>
/// Ambient write instant for record versions: a write puts one UTC instant
/// on the call's async context so every record it touches carries the SAME
/// version. Versions are Unix-millisecond longs. The instant is truncated to
/// millisecond precision before use. Same shape as RecordWriteContext's
/// AsyncLocal-scoped, `using`-disposed marker. Writes OUTSIDE a scope mint
/// their own instant (the same truncation).
/// </summary>
public static class RecordWriteInstant
{
    /// <summary>
    /// Versions keep whole milliseconds: an instant 1.5005 s after the Unix epoch becomes version
    /// 1500, and FromVersion(1500) gives back 1.5 s.
    /// </summary>
    private static readonly AsyncLocal<DateTime?> _stamped = new();

    /// <summary>The write's instant (Unix-millisecond-granular UTC), or a freshly minted one when
    /// no scope is active.</summary>
    public static DateTime Now() => _stamped.Value ?? StorageInstant.MillisecondUtcNow();

    public static IDisposable Begin(DateTime at)
    {
        // Saved so that disposing a nested scope restores the outer instant.
        var previous = _stamped.Value;
        // SpecifyKind relabels rather than converts: a local-time value is read as if it were
        // already UTC, so callers must pass a UTC instant.
        _stamped.Value = StorageInstant.ToMillisecond(DateTime.SpecifyKind(at, DateTimeKind.Utc));
        return new Reset(previous);
    }

    /// <summary>Persist <see cref="DateTime"/> ⇒ the INTEGER version column.</summary>
    public static long ToVersion(DateTime at) =>
        new DateTimeOffset(DateTime.SpecifyKind(at, DateTimeKind.Utc)).ToUnixTimeMilliseconds();

    /// <summary>INTEGER version column ⇒ UTC <see cref="DateTime"/>.</summary>
    public static DateTime FromVersion(long version) =>
        DateTimeOffset.FromUnixTimeMilliseconds(version).UtcDateTime;

    private sealed class Reset(DateTime? previous) : IDisposable
    {
        public void Dispose() => _stamped.Value = previous;
    }
}
