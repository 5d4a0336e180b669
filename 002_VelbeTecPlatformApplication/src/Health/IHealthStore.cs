using VelbeTec.Platform.Domain.Health;

namespace VelbeTec.Platform.Application.Health;

/// <summary>
/// Read/write surface for the collector tables. The channel-status enums in the responses are plain
/// strings (<c>platform_contracts.md</c> "Channel health" wire shape) — the infra-status update-channel
/// enum that also carries <c>deprecated</c> is for the live infra collector (a follow-up PR), not this
/// engine.
/// </summary>
public interface IHealthStore
{
    /// <returns>Whether the sample was accepted (envelope within bounds; dedupe replays are accepted).</returns>
    Task<bool> RecordProbeAsync(HealthProbe probe, CancellationToken ct);
    /// <summary>Latest probe per <c>(system, check)</c> for <paramref name="pop"/> — not env-scoped.</summary>
    Task<IReadOnlyList<HealthCurrentEntryDto>> GetCurrentAsync(string pop, CancellationToken ct);
    /// <summary>Precomputed day roll-ups for <paramref name="pop"/>, newest-first by the store.</summary>
    Task<IReadOnlyList<HealthDayRollup>> GetHistoryAsync(string pop, int days, CancellationToken ct);
    /// <summary>Raw samples for the window (200 ms-probe transition seconds), newest-first.</summary>
    Task<IReadOnlyList<HealthProbe>> GetRecentProbesAsync(string pop, int minutes, CancellationToken ct);
    /// <summary>Rebuild one <c>(pop, system, day)</c> roll-up from raw rows — the idempotent scheduled pass.</summary>
    Task RollupDayAsync(string pop, string system, DateOnly day, CancellationToken ct);
}
