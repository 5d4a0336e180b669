namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// One observed launch, for the admin lease-ledger surface — the current
/// counterpart of GC's <c>LeaseItem</c>. <c>deploymentId</c> plays the role of
/// GC's <c>lease_id</c> (the stable correlation handle); the remaining fields
/// are ADAPTED, not copies of GC's GCE-VM fields: there is no zone/preemption/
/// hostname/URL — a room server is identified by its deployment id and is
/// reachable via the room it heartbeats, not a per-instance address.
///
/// <para><c>state</c> is DERIVED, never stored: see
/// <see cref="ILaunchLedger"/>.</para>
/// </summary>
public sealed record LaunchItem(
    string DeploymentId,
    string Region,
    string Pop,
    string ExpectedRoomName,
    string Origin,
    DateTimeOffset LaunchedAt,
    DateTimeOffset? RegisteredAt,
    DateTimeOffset? DeadAt,
    string State,
    string FailureKind,
    string FailureDetail);
