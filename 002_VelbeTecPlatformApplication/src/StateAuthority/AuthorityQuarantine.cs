namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>A prior-epoch waiter carried intact across the cutover (SA-003): persisted durably together
/// with the queue so every waiter survives the ↑E. Replayed till premaster (§3.1, §8.1.S18).</summary>
public sealed record AuthorityQuarantineEntry(string Id, long Generation, string Epoch, AuthorityObjectRef Ref,
    bool Deleted, string? LastError, string? StateJson, DateTime QuarantinedAt);

/// <summary>A prior-epoch waiter carried across the cutover as a live in-flight, NOT replayed (SA-003):
/// its S10 prepare/begin leg already ran in E_old and a failed-over graph opens a fresh retry session,
/// so the E_old <c>MutationResult</c> would be a stale <c>retry_session_mismatch</c> and replay a
/// TTL-rejected envelope. It stays in-flight under its old session so a live attached <c>RetryExecutor</c>
/// finishes its bounded retry against the E2 authority, returns THAT E2 result, and clears the waiter;
/// only when nobody resumes it within <c>MaxInFlightAge</c> is it settled <c>quarantined_prior_epoch</c>
/// (a per-call fail). Persisted so the pass survives the ↑E (§3.1, §8.1.S18).</summary>
public sealed record AuthorityCarriedEntry(string Id, long Generation, string Epoch, AuthorityObjectRef Ref,
    long PersistedRevision, AuthorityState State);

/// <summary>The carry-eligibility and state (de)serialization rules for cross-epoch preservation (SA-003).</summary>
public static class AuthorityCarry
{
    /// <summary>A waiter's state can be carried intact only when its field payload and deleted snapshot
    /// serialize to JSON — an exotic unserializable value would otherwise lose the waiter across the
    /// ↑E. A non-serializable waiter is neither carried nor replayed by a failover; it stays on the
    /// durable queue for the prior-epoch owner (SA-003).</summary>
    public static bool CanCarry(AuthorityState state)
        => TryEncode(state.Fields, out _) && TryEncode(state.DeletedSnapshot, out _);

    /// <summary>Serialize state fields for a durable quarantine row; false when unserializable.</summary>
    public static bool TryEncode(IReadOnlyDictionary<string, object?>? fields, out string? json)
    {
        json = null;
        // A null map encodes as success with null JSON, so a waiter with no deleted snapshot still
        // passes CanCarry, and Decode turns the null back into null.
        if (fields is null) return true;
        // Only these three exception types count as unserializable and return false; any other
        // exception propagates to the caller.
        try { json = System.Text.Json.JsonSerializer.Serialize(fields); return true; }
        catch (Exception ex) when (ex is NotSupportedException or System.Text.Json.JsonException or InvalidOperationException)
        { return false; }
    }

    /// <summary>Deserialize a carried waiter's fields back into an object map. JSON values are clone-owned
    /// and inert, so replaying them through a new mutation can't alias the current graph (§6.2).</summary>
    public static IReadOnlyDictionary<string, object?>? Decode(string? json)
    {
        if (json is null) return null;
        // A stored JSON literal null deserializes to null; the fallback turns it into an empty map
        // rather than a null map.
        var raw = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.JsonElement>>(json)
            ?? new Dictionary<string, System.Text.Json.JsonElement>(StringComparer.Ordinal);
        // Null and Undefined values become CLR null, and others are cloned so they outlive their
        // source document. For example, {"a":null,"b":1} gives a=null and b=a Number element
        // holding 1.
        return raw.ToDictionary(kv => kv.Key,
            kv => (object?)(kv.Value.ValueKind is System.Text.Json.JsonValueKind.Null or System.Text.Json.JsonValueKind.Undefined
                ? null : kv.Value.Clone()), StringComparer.Ordinal);
    }
}
