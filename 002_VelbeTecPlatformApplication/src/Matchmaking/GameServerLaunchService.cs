using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Domain.Functions;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// LaunchGameServer (ADR-004, game-rooms/spec.md) — the platform's deployment gate.
/// Refuses honestly — a typed, actionable domain error, never a fabricated success — unless the
/// function's matchmaking configuration resolves, the function's declared MaxRooms quota is not
/// exhausted (<see cref="RoomQuota" />), and the project has an orchestrator token configured for
/// that environment. Platform-pooled functions are placed through the pooled launcher instead.
/// Otherwise it calls the configured orchestrator (the <see cref="IGameServerOrchestrator" /> port)
/// to deploy one instance, handing it the per-deployment platform credential when an issuer is
/// configured. Orchestration failures surface as Problem results (capacity/quota, region,
/// credential, unreachable).
/// </summary>
public sealed class GameServerLaunchService : IGameServerLaunchService
{
    private readonly IMatchmakingEligibility _eligibility;
    private readonly IRoomRegistry _rooms;
    private readonly ISecretStore _secrets;
    private readonly IGameServerOrchestrator _orchestrator;
    private readonly ILaunchReservationStore _reservations;
    private readonly IDeploymentRecordStore? _deployments;
    private readonly ILaunchCredentialIssuer? _credentialIssuer;
    private readonly IRoomExecutorRunLookup? _executorRuns;
    private readonly IPooledRoomLauncher? _pooledLauncher;
    private readonly Func<DateTimeOffset> _now;
    private readonly TimeSpan _launchPendingTtl;
    private readonly Func<string> _newDeploymentId;
    private readonly Func<string> _newRoomName;

    /// <summary>The secret name for the orchestrator API token.</summary>
    public const string OrchestratorTokenSecretName = "EDGEGAP_API_TOKEN";

    public GameServerLaunchService(
        IMatchmakingEligibility eligibility,
        IRoomRegistry rooms,
        ISecretStore secrets,
        IGameServerOrchestrator orchestrator,
        ILaunchReservationStore reservations,
        int launchPendingTtlSeconds = 60,
        Func<DateTimeOffset>? now = null,
        IDeploymentRecordStore? deployments = null,
        ILaunchCredentialIssuer? credentialIssuer = null,
        Func<string>? newDeploymentId = null,
        Func<string>? newRoomName = null,
        IRoomExecutorRunLookup? executorRuns = null,
        IPooledRoomLauncher? pooledLauncher = null)
    {
        _eligibility = eligibility;
        _rooms = rooms;
        _secrets = secrets;
        _orchestrator = orchestrator;
        _reservations = reservations;
        _deployments = deployments;
        _credentialIssuer = credentialIssuer;
        _executorRuns = executorRuns;
        _pooledLauncher = pooledLauncher;
        _now = now ?? (() => DateTimeOffset.UtcNow);
        _launchPendingTtl = TimeSpan.FromSeconds(launchPendingTtlSeconds);
        _newDeploymentId = newDeploymentId ?? (() => Guid.NewGuid().ToString("N"));
        _newRoomName = newRoomName ?? (() => $"launched-{Guid.NewGuid():N}");
    }

    public async Task<OrchestratorLaunchResult> LaunchAsync(
        RoomScope scope, LaunchOrigin origin, string? playerId, string? region, CancellationToken ct)
    {
        // Refusal order matters. An unknown function fails before any quota read, and a full quota
        // fails before a reservation is taken, so neither refusal has anything to release.
        var config = await _eligibility.GetConfigAsync(scope, ct)
            ?? throw DomainException.NotFound("Function");

        await RoomQuota.EnsureBelowMaxRoomsAsync(_rooms, scope, config.MaxRooms,
            "the launch was refused before calling the orchestrator", ct);

        // Client-origin launches each mint a distinct reservation token that only one player
        // can ever hold, so two rooms launched for one bucket strand whoever is matched to the
        // orphan one. A pending reservation younger than the launch-pending TTL therefore
        // refuses this launch. Server-origin launches remain unguarded.
        var reserves = TakesReservation(origin);
        // Server-origin launches skip the reservation entirely, so the outer catch releases only
        // when one was taken.
        if (reserves)
        {
            var reservation = await _reservations.TryReserveAsync(scope, origin, playerId, _now(), _launchPendingTtl, ct);
            // An expired reservation was taken over. The metric is tagged with the displaced
            // launch's origin, or this launch's origin when none is reported. Execution then falls
            // through to the "taken" count, so a takeover counts twice.
            if (reservation.Outcome == LaunchReservationOutcome.TakenAfterExpiry) // internal: telemetry
                MatchmakingMetrics.LaunchReservations.Add(1,
                    MatchmakingMetrics.ReservationTags(scope, "expired", reservation.Displaced?.Origin ?? origin));
            if (reservation.Outcome == LaunchReservationOutcome.Refused) // internal: telemetry
            {
                MatchmakingMetrics.LaunchReservations.Add(1,
                    MatchmakingMetrics.ReservationTags(scope, "refused", origin));
                // With the default 60-second TTL, RetryAfterSeconds is 60. Because the TTL comes
                // from whole seconds, the ceiling only guards the conversion.
                throw new DomainException(429, "room_quota_exceeded", "Room quota exceeded",
                    "A launch for this function is already in flight; wait for it to register its room.")
                    { RetryAfterSeconds = (int)Math.Ceiling(_launchPendingTtl.TotalSeconds) };
            }
            MatchmakingMetrics.LaunchReservations.Add(1,
                MatchmakingMetrics.ReservationTags(scope, "taken", origin));
        }

        string? recordedDeploymentId = null;
        try
        {
            // platform-pooled — the pooled path's inputs differ genuinely (no per-env credential,
            // artifact matching, probe-bound readiness), so it is a distinct method behind its own port.
            if (_executorRuns is not null
                && await _executorRuns.ResolveAsync(scope.ProjectId, scope.Env, scope.FunctionSlug, ct)
                    == "platform-pooled")
            {
                // A function resolved as pooled but with no pooled launcher fails here rather than
                // falling back to the token path. The outer catch still releases the reservation.
                if (_pooledLauncher is null)
                    throw DomainException.RoomHostUnavailable(scope.FunctionSlug);
                // The pooled path checks no token, issues no credential and records no deployment,
                // so recordedDeploymentId stays null.
                var placement = await _pooledLauncher.PlaceAsync(scope, region, _newRoomName,
                    attributes: null, origin, ct);
                return new OrchestratorLaunchResult(placement.InstanceId, placement.Region, placement.Pop);
            }

            // A missing secret, an empty value and a value that is not valid base64 all arrive
            // here as null and surface as the same 409.
            var token = await ReadTokenAsync(scope, ct);
            if (string.IsNullOrWhiteSpace(token))
                throw new DomainException(409, "orchestrator_not_configured",
                    "Orchestrator not configured",
                    $"No '{OrchestratorTokenSecretName}' secret is set for this project and environment. "
                    + "The studio supplies its own Edgegap API token at onboarding (game-rooms/ADR-004).");

            var deploymentId = _newDeploymentId();
            // This name travels to the orchestrator as ExpectedServerInstanceId and is bound into
            // the credential. Both must come from the same call.
            var expectedRoomName = _newRoomName();

            // Per-deployment platform credential (game-rooms/spec.md), issued here: each launch
            // mints its own distinct pair, so two launches never share one.
            var credential = _credentialIssuer?.Issue(scope, deploymentId, expectedRoomName);

            // The declared outcome is only ever recorded when it is honest — the orchestrator's
            // own answer — never guessed, absent, or prefill-derived.
            if (_deployments is not null)
                await _deployments.RecordLaunchAsync(scope, deploymentId, expectedRoomName, region,
                    origin,
                    _now(), ct);
            // The deployment is recorded before the orchestrator call, so a launch that throws
            // mid-call still leaves a row. Setting this marks that row for the outer catch to
            // fail.
            recordedDeploymentId = deploymentId;

            try
            {
                return await _orchestrator.LaunchAsync(
                    new OrchestratorLaunchRequest(scope.ProjectId, scope.Env, scope.FunctionSlug,
                        region, token,
                        ApiUrl: credential?.ApiUrl,
                        RoomName: expectedRoomName,
                        DeploymentToken: credential?.DeploymentToken),
                    ct);
            }
            catch (OrchestratorLaunchException ex)
            {
                // The typed failure is finalized here with its kind and safe detail.
                if (_deployments is not null)
                    await _deployments.MarkFailedAsync(deploymentId, _now(), ct, ex.Kind, ex.SafeDetail);
                // Clearing the id stops the outer catch from marking the same deployment failed a
                // second time without those details.
                recordedDeploymentId = null; // failure finalized
                throw Map(ex);
            }
        }
        catch
        {
            // Any failure after the reservation — the pooled placement, the token check, the
            // orchestrator call — releases the pending reservation immediately, so an honest
            // refusal doesn't strand a new launch.
            if (reserves)
                await _reservations.ReleaseAsync(scope, ct);
            // This is reached for non-orchestrator exceptions, including cancellation, after the
            // record exists. Those are marked failed with no kind or detail.
            if (_deployments is not null && recordedDeploymentId is not null)
                await _deployments.MarkFailedAsync(recordedDeploymentId, _now(), ct);
            throw;
        }
    }

    /// <summary>
    /// Whether launches from <paramref name="origin" /> hold the one-pending-launch-per-function
    /// guard — <see cref="LaunchOrigin.Server" /> is the game server's own programmatic create,
    /// which must keep its honest back-to-back launches.
    /// </summary>
    public static bool TakesReservation(LaunchOrigin origin) => origin != LaunchOrigin.Server;

    /// <summary>
    /// Decodes the orchestrator token for this project and environment.
    /// </summary>
    private async Task<string?> ReadTokenAsync(RoomScope scope, CancellationToken ct)
    {
        // The name must match exactly and case-sensitively. If several secrets share the name, the
        // first listed wins.
        var secret = (await _secrets.ListAsync(scope.ProjectId, scope.Env, ct))
            .FirstOrDefault(s => string.Equals(s.Name, OrchestratorTokenSecretName, StringComparison.Ordinal));
        if (secret is null || string.IsNullOrEmpty(secret.ValueCipher))
            return null;

        // The stored value is read as base64-encoded UTF-8. Malformed base64 is treated the same
        // as an absent secret.
        try { return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(secret.ValueCipher!)); }
        catch (FormatException) { return null; }
    }

    /// <summary>
    /// Maps an orchestrator failure to a typed, actionable domain error — honest, and never a
    /// fabricated success.
    /// </summary>
    private static DomainException Map(OrchestratorLaunchException ex) => ex.Kind switch
    {
        OrchestratorFailureKind.CapacityRefused => new DomainException(503,
            "orchestrator_capacity", "Orchestrator capacity refused",
            "The orchestrator refused the deployment on its own quota or capacity; retry later."),
        OrchestratorFailureKind.RegionUnavailable => new DomainException(503,
            "region_unavailable", "Region unavailable",
            "The requested region is not available for this application; retry another region or omit it."),
        OrchestratorFailureKind.CredentialRejected => new DomainException(502,
            "orchestrator_credential_rejected", "Orchestrator credential rejected",
            "The configured orchestrator token was refused upstream; rotate the secret."),
        _ => new DomainException(502, "orchestrator_unreachable", "Orchestrator unreachable",
            "The orchestrator could not be reached; retry later."),
    };
}
