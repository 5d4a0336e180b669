/*
 * Holds and retry sessions for a state authority are kept here. An `EnvMaintenance` ends its
 * engine hold on first disposal, and `EnvMaintenanceSet` disposes a list of such holds.
 * `RetrySessionRegistry.Open` stores a session and hands out a signed token. `Check` verifies that
 * token against the signing key, epoch, scope and clock. `Reserve`, `Complete`, `Forget` and
 * `Lookup` then manage operation records keyed by the session id the check returned. All session
 * and counter state is shared under `_gate`, and reservations and opens first run `Reclaim`.
 */
using System.Globalization;
using VelbeTec.Platform.Application.Abstractions;
using VelbeTec.Platform.Domain;
using System.Security.Cryptography;
using System.Text;
using VelbeTec.Platform.Domain.Configuration;

namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>A maintenance hold for one (project, env). Disposing it ends the hold at the
/// engine exactly once; `None` belongs to no engine and ends nothing.
/// </summary>
public sealed class EnvMaintenance : IAsyncDisposable
{
    /// <summary>
    /// The engine is null here, so disposing `None` only flips its flag and calls nothing.
    /// </summary>
    public static readonly EnvMaintenance None = new(null!, string.Empty, string.Empty);

    private readonly StateAuthorityEngine? _engine;
    /// <summary>
    /// This is 0 until the first disposal and 1 afterwards; `Interlocked.Exchange` lets only one of
    /// several concurrent or repeated disposals see 0.
    /// </summary>
    private int _ended;
    internal EnvMaintenance(StateAuthorityEngine? engine, string projectId, string env)
    {
        _engine = engine;
        ProjectId = projectId;
        Env = env;
    }
    public string ProjectId { get; }
    public string Env { get; }

    public ValueTask DisposeAsync()
    {
        if (Interlocked.Exchange(ref _ended, 1) == 0)
            _engine?.EndMaintenance(ProjectId, Env);
        return ValueTask.CompletedTask;
    }
}

/// <summary>A set of per-(project,env) maintenance holds; disposing it ends each of them in
/// turn.</summary>
public sealed class EnvMaintenanceSet(IReadOnlyList<EnvMaintenance> maintained) : IAsyncDisposable
{
    private IReadOnlyList<EnvMaintenance> maintained = maintained;
    public async ValueTask DisposeAsync()
    {
        // Holds are ended one after another in list order. A hold that was already disposed
        // elsewhere does nothing, because of its own flag.
        foreach (var m in maintained)
            await m.DisposeAsync();
    }
}

/// <summary>The disabled authority: never enabled, and has no engine.
/// </summary>
public sealed class DisabledStateAuthority : IStateAuthority
{
    public static readonly DisabledStateAuthority Instance = new();
    public bool Enabled => false;
    public StateAuthorityEngine? Current => null;
}

/// <summary>Host-level retry sessions: a process-local HMAC-sealed token bound to the scope
/// and the epoch, a ceiling on operation records, and a reclaim pass on each open and
/// reservation. Entries never outlive the session that opened them — reclaim GCs an expired
/// session only once every operation it holds has a recorded result — so a result stays
/// recoverable and the ceilings stay true capacities, never insertion quotas.</summary>
public sealed class RetrySessionRegistry(StateAuthorityLimits limits, string epoch, TimeProvider? clock = null)
{
    /// <summary>
    /// The key is random for each registry instance, so a token signed by another instance or
    /// process fails the signature comparison in `Check`.
    /// </summary>
    private readonly byte[] _key = RandomNumberGenerator.GetBytes(32);
    private readonly TimeProvider _clock = clock ?? TimeProvider.System;

    public sealed record SessionCheck(SessionCheckKind Kind, string? SessionId, TimeSpan Remaining)
    {
        public static readonly SessionCheck Invalid = new(SessionCheckKind.Invalid, null, TimeSpan.Zero);
        public static SessionCheck Expired(string id) => new(SessionCheckKind.Expired, id, TimeSpan.Zero);
        public static SessionCheck Valid(string id, TimeSpan remaining) => new(SessionCheckKind.Valid, id, remaining);
    }
    public enum SessionCheckKind { Valid, Expired, Invalid }

    public sealed record Reservation(ReservationKind Kind, AuthorityResult? Result = null)
    {
        public static readonly Reservation Started = new(ReservationKind.Started);
        public static readonly Reservation InFlight = new(ReservationKind.InFlight);
        public static readonly Reservation Mismatch = new(ReservationKind.Mismatch);
        public static readonly Reservation Full = new(ReservationKind.Full);
        public static readonly Reservation SessionGone = new(ReservationKind.SessionGone);
        public static Reservation Completed(AuthorityResult result) => new(ReservationKind.Completed, result);
    }
    public enum ReservationKind { Started, InFlight, Completed, Mismatch, Full, SessionGone }

    public sealed record LookupResult(LookupKind Kind, AuthorityResult? Result = null)
    {
        public static readonly LookupResult Unknown = new(LookupKind.Unknown);
        public static readonly LookupResult InFlight = new(LookupKind.InFlight);
        public static LookupResult Completed(AuthorityResult result) => new(LookupKind.Completed, result);
    }
    public enum LookupKind { Unknown, InFlight, Completed }

    /// <summary>
    /// `ExpiresAt` is in `TimeProvider` timestamp units, not in `DateTime` ticks.
    /// </summary>
    private sealed class Session(long expiresAt)
    {
        public long ExpiresAt { get; } = expiresAt;
        public Dictionary<Guid, Entry> Operations { get; } = new();
    }
    private sealed class Entry(string payloadHash)
    {
        public string PayloadHash { get; } = payloadHash;
        public AuthorityResult? Result { get; set; }
    }

    private readonly object _gate = new();
    private readonly Dictionary<string, Session> _sessions = new(StringComparer.Ordinal);
    /// <summary>
    /// This counts operation records across all sessions, not sessions; `Reserve`, `Forget` and
    /// `Reclaim` keep it in step with the dictionaries.
    /// </summary>
    private int _entries;

    public int Entries { get { lock (_gate) return _entries; } }

    public AuthorityContext? Open(AuthorityScope scope)
    {
        // 16 random bytes give a 32-character lowercase hex id.
        var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        var expiresAt = _clock.GetTimestamp() + Ticks(limits.RetrySessionDuration);
        // The payload has four fields joined by '|', and `Check` rejects any payload that does not
        // split back into exactly four.
        var payload = string.Join('|', id, ScopeHash(scope), epoch, expiresAt.ToString(CultureInfo.InvariantCulture));
        // The token is the Base64Url payload, a dot, then the Base64Url HMAC of the same payload
        // string.
        var token = Base64Url(Encoding.UTF8.GetBytes(payload)) + "." + Base64Url(Sign(payload));
        lock (_gate)
        {
            Reclaim();
            // The session count is compared against the same ceiling that `Reserve` applies to
            // operation records. The caller gets null instead of a context.
            if (_sessions.Count >= limits.MaxRegistryEntries)
                return null; // Never drop the oldest silently — pretending progress was lost is a lie.
            _sessions[id] = new Session(expiresAt);
        }
        return new AuthorityContext(epoch, token, limits.RetrySessionDuration);
    }

    public SessionCheck Check(AuthorityScope scope, string token)
    {
        if (string.IsNullOrEmpty(token)) return SessionCheck.Invalid;
        var cut = token.IndexOf('.');
        // A cut at 0 means an empty payload part, and a cut at the end means an empty signature
        // part.
        if (cut <= 0 || cut == token.Length - 1) return SessionCheck.Invalid;
        string payload;
        byte[] signature;
        try
        {
            payload = Encoding.UTF8.GetString(FromBase64Url(token[..cut]));
            signature = FromBase64Url(token[(cut + 1)..]);
        }
        catch (FormatException)
        {
            return SessionCheck.Invalid;
        }
        // `FixedTimeEquals` returns false when the lengths differ, so a truncated signature is
        // rejected here as well.
        if (!CryptographicOperations.FixedTimeEquals(signature, Sign(payload))) return SessionCheck.Invalid;
        var parts = payload.Split('|');
        // A token from another epoch is rejected even if its signature is valid.
        if (parts.Length != 4 || parts[2] != epoch) return SessionCheck.Invalid;
        // A token is bound to principal, project and env together, so presenting it under a
        // different scope is rejected.
        if (!string.Equals(parts[1], ScopeHash(scope), StringComparison.Ordinal)) return SessionCheck.Invalid;
        if (!long.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out var expiresAt))
            return SessionCheck.Invalid;
        var now = _clock.GetTimestamp();
        // An expired token still reports its session id, so callers can still look up results
        // recorded under it.
        if (now >= expiresAt) return SessionCheck.Expired(parts[0]);
        return SessionCheck.Valid(parts[0], _clock.GetElapsedTime(now, expiresAt));
    }

    public Reservation Reserve(string sessionId, Guid operationId, string payloadHash)
    {
        lock (_gate)
        {
            Reclaim();
            if (!_sessions.TryGetValue(sessionId, out var session)) return Reservation.SessionGone;
            // A repeated operation id never creates a second record. A different payload hash
            // gives `Mismatch`, and the same hash gives the stored result or `InFlight`.
            if (session.Operations.TryGetValue(operationId, out var existing))
                return !string.Equals(existing.PayloadHash, payloadHash, StringComparison.Ordinal)
                    ? Reservation.Mismatch
                    : existing.Result is { } result ? Reservation.Completed(result) : Reservation.InFlight;
            // For example, with `MaxOperationsPerSession` at 2, a session already holding two
            // records gets `Full` even if the global count has room.
            if (session.Operations.Count >= limits.MaxOperationsPerSession || _entries >= limits.MaxRegistryEntries)
                return Reservation.Full;
            session.Operations[operationId] = new Entry(payloadHash);
            _entries++;
            return Reservation.Started;
        }
    }

    /// <summary>
    /// An unknown session or operation is ignored without error. A second call overwrites the
    /// stored result.
    /// </summary>
    public void Complete(string sessionId, Guid operationId, AuthorityResult result)
    {
        lock (_gate)
            if (_sessions.TryGetValue(sessionId, out var session) && session.Operations.TryGetValue(operationId, out var entry))
                entry.Result = result;
    }

    public void Forget(string sessionId, Guid operationId)
    {
        lock (_gate)
            if (_sessions.TryGetValue(sessionId, out var session) && session.Operations.Remove(operationId))
                _entries--;
    }

    /// <summary>
    /// No `Reclaim` runs here, so an expired session that has not yet been collected still answers
    /// lookups.
    /// </summary>
    public LookupResult Lookup(string sessionId, Guid operationId)
    {
        lock (_gate)
            return _sessions.TryGetValue(sessionId, out var session) &&
                   session.Operations.TryGetValue(operationId, out var entry)
                ? entry.Result is { } result ? LookupResult.Completed(result) : LookupResult.InFlight
                : LookupResult.Unknown;
    }

    /// <summary>
    /// The caller must already hold `_gate`, since this mutates `_sessions` and `_entries`.
    /// </summary>
    private void Reclaim()
    {
        var now = _clock.GetTimestamp();
        List<string>? stale = null;
        foreach (var (id, session) in _sessions)
            if (now >= session.ExpiresAt && session.Operations.Values.All(e => e.Result is not null))
                (stale ??= []).Add(id);
        if (stale is null) return;
        foreach (var id in stale)
        {
            // The session's whole record count is subtracted before removal, keeping `_entries`
            // equal to the records that remain.
            _entries -= _sessions[id].Operations.Count;
            _sessions.Remove(id);
        }
    }

    private byte[] Sign(string payload) => HMACSHA256.HashData(_key, Encoding.UTF8.GetBytes(payload));
    private static string ScopeHash(AuthorityScope scope) => Convert.ToHexString(SHA256.HashData(
        Encoding.UTF8.GetBytes(string.Join('\u001f', scope.Principal, scope.ProjectId, scope.Env)))).ToLowerInvariant();
    /// <summary>
    /// For example, 30 seconds at a frequency of 10,000,000 gives 300,000,000 timestamp units.
    /// </summary>
    private long Ticks(TimeSpan span) => (long)(span.TotalSeconds * _clock.TimestampFrequency);
    private static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    private static byte[] FromBase64Url(string text)
    {
        var encoded = text.Replace('-', '+').Replace('_', '/');
        // This restores '=' padding to a multiple of four. A length of 6 gets two, and a length of
        // 8 gets none. A length leaving remainder 1 still fails with a `FormatException`, which
        // `Check` turns into `Invalid`.
        encoded = encoded.PadRight(encoded.Length + (4 - encoded.Length % 4) % 4, '=');
        return Convert.FromBase64String(encoded);
    }
}
