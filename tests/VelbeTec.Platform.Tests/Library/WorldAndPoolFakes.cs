/*
 * In-memory implementations of the platform ports that world-map, launch and machine-pool tests
 * wire into the services under test. The stores keep rows in public lists or dictionaries that
 * tests seed and inspect directly. Several fakes also expose a call log (Stopped, Placed,
 * Destroyed, Orders, Deleted) or a switch (Refuse, Fail, IssueFails, Register) that forces a
 * failure or skip path. FakeLauncher writes into a shared FakeRooms, so placed rooms become
 * visible to room code. The two version-checked stores differ: FakeSlots raises the version
 * itself, while FakePools expects the caller to have raised it already.
 */
using System.Text.Json;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Matchmaking;
using VelbeTec.Platform.Application.Provisioning;
using VelbeTec.Platform.Application.WorldMaps;
using VelbeTec.Platform.Domain.Functions;
using VelbeTec.Platform.Domain.Provisioning;
using VelbeTec.Platform.Domain.WorldMaps;

namespace VelbeTec.Platform.Tests.Library.Fakes;

// Small in-memory ports for the world-map, launch and machine-pool tests. Stores hand out copies, as a database would, and
// version-fenced writes bump the version on the written object.

static class Copy
{
    /// <summary>
    /// Makes a deep copy by a System.Text.Json round trip. With default options only public
    /// properties survive, so anything the serializer skips comes back at its default.
    /// </summary>
    public static T Of<T>(T x) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(x))!;
}

sealed class FakeFunctions(params CloudFunction[] fns) : Fake<ICloudFunctionStore>
{
    /// <summary>
    /// Reads only from the array given at construction, and returns null when no function matches
    /// both project and id.
    /// </summary>
    public Task<CloudFunction?> FindAsync(string projectId, string functionId, CancellationToken ct) => Task.FromResult(fns.FirstOrDefault(f => f.ProjectId == projectId && f.Id == functionId));
}

sealed class FakeStops : Fake<IProcessStopGateway>
{
    public readonly List<string> Stopped = [];
    /// <summary>
    /// Always reports success, and logs "machine/room/cause" so tests can assert which processes
    /// were stopped.
    /// </summary>
    public Task<bool> TryStopProcessAsync(RoomScope scope, string machineId, string roomName, string cause, CancellationToken ct)
    {
        Stopped.Add($"{machineId}/{roomName}/{cause}");
        return Task.FromResult(true);
    }
}

sealed class FakeWorldMaps : Fake<IWorldMapStore>
{
    public readonly List<WorldMap> Rows = [];
    /// <summary>
    /// The current map for each (project, env, slug) is its highest revision. Older revisions stay
    /// in Rows.
    /// </summary>
    IEnumerable<WorldMap> Current => Rows.GroupBy(m => (m.ProjectId, m.Env, m.ExecutorSlug)).Select(g => g.MaxBy(m => m.Revision)!);
    public Task<WorldMap?> GetCurrentAsync(string projectId, string env, string executorSlug, CancellationToken ct) => Task.FromResult(Current.FirstOrDefault(m => m.ProjectId == projectId && m.Env == env && m.ExecutorSlug == executorSlug));
    public Task<bool> TryInsertAsync(WorldMap map, CancellationToken ct)
    {
        // The unique index is (project, env, slug, revision).
        if (Rows.Any(m => m.ProjectId == map.ProjectId && m.Env == map.Env && m.ExecutorSlug == map.ExecutorSlug && m.Revision == map.Revision)) return Task.FromResult(false);
        // Stores the caller's object itself, not a copy.
        Rows.Add(map);
        return Task.FromResult(true);
    }
    public Task<IReadOnlyList<WorldMap>> ListCurrentAsync(CancellationToken ct) => Task.FromResult<IReadOnlyList<WorldMap>>(Current.ToList());
    /// <summary>
    /// Removes every revision for the executor, but reports 1 or 0 rather than the number of rows
    /// removed.
    /// </summary>
    public Task<int> DeleteAsync(string projectId, string env, string executorSlug, CancellationToken ct) => Task.FromResult(Rows.RemoveAll(m => m.ProjectId == projectId && m.Env == env && m.ExecutorSlug == executorSlug) > 0 ? 1 : 0);
}

sealed class FakeSlots : Fake<IWorldSlotStore>
{
    public readonly Dictionary<string, WorldSlot> Rows = [];
    public Task<IReadOnlyList<WorldSlot>> ListAsync(string projectId, string env, string executorSlug, CancellationToken ct)
        => Task.FromResult<IReadOnlyList<WorldSlot>>(Rows.Values.Where(s => s.ProjectId == projectId && s.Env == env && s.ExecutorSlug == executorSlug).OrderBy(s => s.ServerId).Select(Copy.Of).ToList());
    /// <summary>
    /// Fails when the id is already present.
    /// </summary>
    public Task<bool> TryInsertAsync(WorldSlot slot, CancellationToken ct) => Task.FromResult(Rows.TryAdd(slot.Id, Copy.Of(slot)));
    public Task<bool> TryReplaceAsync(WorldSlot slot, int expectedVersion, CancellationToken ct)
    {
        // Example: with stored version 3 and expected 3 the call succeeds, leaving version 4 on
        // both the caller's slot and the stored copy. Any other expected value changes nothing.
        if (!Rows.TryGetValue(slot.Id, out var row) || row.Version != expectedVersion) return Task.FromResult(false);
        slot.Version = expectedVersion + 1;
        Rows[slot.Id] = Copy.Of(slot);
        return Task.FromResult(true);
    }
    /// <summary>
    /// Deletes only when the stored version equals expectedVersion. A missing id also returns
    /// false.
    /// </summary>
    public Task<bool> TryDeleteAsync(string slotId, int expectedVersion, CancellationToken ct) => Task.FromResult(Rows.TryGetValue(slotId, out var row) && row.Version == expectedVersion && Rows.Remove(slotId));
    public Task<int> DeleteForExecutorAsync(string projectId, string env, string executorSlug, CancellationToken ct)
    {
        // The ids are collected first and then removed, and the count returned is the number of
        // slots removed.
        var gone = Rows.Values.Where(s => s.ProjectId == projectId && s.Env == env && s.ExecutorSlug == executorSlug).Select(s => s.Id).ToList();
        gone.ForEach(id => Rows.Remove(id));
        return Task.FromResult(gone.Count);
    }
}

sealed class FakeLauncher(FakeRooms rooms) : IPooledRoomLauncher
{
    /// <summary>
    /// Records each placement, in call order, with its requested attributes.
    /// </summary>
    public readonly List<(string Room, JsonElement? Attributes)> Placed = [];
    public Exception? Refuse;
    /// <summary>
    /// When false, placements are still logged and returned, but no room is added to rooms.
    /// </summary>
    public bool Register = true;
    public Task<PooledRoomPlacement> PlaceAsync(RoomScope scope, string region, Func<string> newRoomName, JsonElement? attributes, LaunchOrigin origin, CancellationToken ct)
    {
        // The configured exception is thrown before newRoomName is called, so nothing is logged.
        if (Refuse is not null) throw Refuse;
        var name = newRoomName();
        Placed.Add((name, attributes));
        // Uses instance "inst-N" and a registration time N seconds after the Unix epoch, where N
        // is the placement count. Later placements therefore register later, and ids stay distinct
        // even if Register was off for earlier calls.
        if (Register) rooms.Add(scope, name, "inst-" + Placed.Count, registeredAt: DateTimeOffset.UnixEpoch.AddSeconds(Placed.Count));
        return Task.FromResult(new PooledRoomPlacement("inst-" + Placed.Count, name, region));
    }
}

/// <summary>
/// Plain settable properties with defaults, so a test changes only what it needs.
/// </summary>
sealed class FakeCluster : IClusterProvisioningSource
{
    public string? Region { get; set; } = "eu-central";
    public string Pop { get; set; } = "fra-1";
    public string Provider { get; set; } = "in-memory";
    public string MachineType { get; set; } = "cx22";
    public IReadOnlyList<string> OfferedModes { get; set; } = ["platform-infra"];
    public IReadOnlyList<DeploymentPoint> OfferedPoints { get; set; } = [new("fra-1", "eu-central")];
    public MachineRetirementMode MachineRetirement { get; set; } = MachineRetirementMode.Automatic;
}

sealed class FakePools : Fake<IMachinePoolStore>
{
    public readonly Dictionary<string, MachinePool> Rows = [];
    /// <summary>
    /// Shared filter for the list methods; every result is a copy.
    /// </summary>
    Task<IReadOnlyList<MachinePool>> Where(Func<MachinePool, bool> f) => Task.FromResult<IReadOnlyList<MachinePool>>(Rows.Values.Where(f).Select(Copy.Of).ToList());
    /// <summary>
    /// Returns a copy of the first pool matching all four keys, or null.
    /// </summary>
    public Task<MachinePool?> FindAsync(string projectId, string env, string executorSlug, string pop, CancellationToken ct) => Task.FromResult(Rows.Values.Where(p => p.ProjectId == projectId && p.Env == env && p.ExecutorSlug == executorSlug && p.Pop == pop).Select(Copy.Of).FirstOrDefault());
    public Task<IReadOnlyList<MachinePool>> ListForExecutorAsync(string projectId, string env, string executorSlug, CancellationToken ct) => Where(p => p.ProjectId == projectId && p.Env == env && p.ExecutorSlug == executorSlug);
    public Task<IReadOnlyList<MachinePool>> ListForEnvAsync(string projectId, string env, CancellationToken ct) => Where(p => p.ProjectId == projectId && p.Env == env);
    public Task<MachinePool?> GetAsync(string poolId, CancellationToken ct) => Task.FromResult(Rows.TryGetValue(poolId, out var p) ? Copy.Of(p) : null);
    public Task<IReadOnlyList<MachinePool>> ListAllAsync(CancellationToken ct) => Where(_ => true);
    public Task InsertAsync(MachinePool pool, CancellationToken ct) { Rows.Add(pool.Id, Copy.Of(pool)); return Task.CompletedTask; }
    public Task<bool> ReplaceAsync(MachinePool pool, CancellationToken ct)
    {
        // The caller must already have raised Version: a stored row at 4 accepts a pool carrying
        // 5. This store does not bump the version itself.
        if (!Rows.TryGetValue(pool.Id, out var row) || row.Version != pool.Version - 1) return Task.FromResult(false);
        Rows[pool.Id] = Copy.Of(pool);
        return Task.FromResult(true);
    }
    /// <summary>
    /// Writes phase and error on the stored row in place. The timestamp is not kept, and an unknown
    /// id returns false.
    /// </summary>
    public Task<bool> SetPhaseAsync(string poolId, string phase, string? lastError, DateTime at, CancellationToken ct)
    {
        if (!Rows.TryGetValue(poolId, out var row)) return Task.FromResult(false);
        (row.Phase, row.LastError) = (phase, lastError);
        return Task.FromResult(true);
    }
    public Task<bool> DeleteAsync(string poolId, CancellationToken ct) => Task.FromResult(Rows.Remove(poolId));
}

sealed class FakeMachines : Fake<IPoolMachineStore>
{
    public readonly Dictionary<string, PoolMachine> Rows = [];
    /// <summary>
    /// Indexes directly, so the setters below throw KeyNotFoundException for an unknown machine id.
    /// </summary>
    PoolMachine Row(string id) => Rows[id];
    public Task InsertAsync(PoolMachine machine, CancellationToken ct) { Rows.Add(machine.Id, Copy.Of(machine)); return Task.CompletedTask; }
    public Task<PoolMachine?> GetAsync(string machineId, CancellationToken ct) => Task.FromResult(Rows.TryGetValue(machineId, out var m) ? Copy.Of(m) : null);
    public Task<IReadOnlyList<PoolMachine>> ListForPoolAsync(string poolId, CancellationToken ct) => Task.FromResult<IReadOnlyList<PoolMachine>>(Rows.Values.Where(m => m.PoolId == poolId).Select(Copy.Of).ToList());
    public Task<bool> TryTransitionAsync(string machineId, string from, string to, DateTime at, string? providerMachineId, CancellationToken ct)
    {
        // Refuses when the row is missing, when its state is not from, or when MachineStates does
        // not allow moving from from to to.
        if (!Rows.TryGetValue(machineId, out var m) || m.State != from || !MachineStates.CanTransition(from, to)) return Task.FromResult(false);
        m.State = to;
        // A null provider id keeps the one already recorded.
        m.ProviderMachineId = providerMachineId ?? m.ProviderMachineId;
        // Stamps the time field for the new state, and any target not named here stamps DeadAt.
        // The discard only lets the assignments sit in a switch expression.
        _ = to switch { "booting" => m.BootingAt = at, "ready" => m.ReadyAt = at, "in_rotation" => m.InRotationAt = at, "draining" => m.DrainingAt = at, _ => m.DeadAt = at };
        return Task.FromResult(true);
    }
    public Task SetLastErrorAsync(string machineId, string lastError, DateTime at, CancellationToken ct) { Row(machineId).LastError = lastError; return Task.CompletedTask; }
    public Task SetProviderMachineIdAsync(string machineId, string providerMachineId, DateTime at, CancellationToken ct) { Row(machineId).ProviderMachineId = providerMachineId; return Task.CompletedTask; }
    /// <summary>
    /// Reports accumulate rather than replace one another.
    /// </summary>
    public Task SetStartupReportAsync(string machineId, MachineStartupReport report, DateTime at, CancellationToken ct) { Row(machineId).StartupReports.Add(report); return Task.CompletedTask; }
    /// <summary>
    /// A null digest is stored as an empty string.
    /// </summary>
    public Task SetImageVersionAsync(string machineId, string imageVersion, string? imageDigest, DateTime at, CancellationToken ct) { (Row(machineId).ImageVersion, Row(machineId).ImageDigest) = (imageVersion, imageDigest ?? string.Empty); return Task.CompletedTask; }
    /// <summary>
    /// Stores a new list holding the given processes.
    /// </summary>
    public Task SetProcessesAsync(string machineId, IReadOnlyList<MachineProcess> processes, DateTime at, CancellationToken ct) { Row(machineId).Processes = [.. processes]; return Task.CompletedTask; }
    /// <summary>
    /// Returns copies of only those machines that MachineStates.IsLive accepts.
    /// </summary>
    public Task<IReadOnlyList<PoolMachine>> ListLiveByProviderMachineIdAsync(string providerMachineId, CancellationToken ct) => Task.FromResult<IReadOnlyList<PoolMachine>>(Rows.Values.Where(m => m.ProviderMachineId == providerMachineId && MachineStates.IsLive(m.State)).Select(Copy.Of).ToList());
}

sealed class FakeProvider(string name = "in-memory") : IMachineProvider
{
    /// <summary>
    /// Keyed by provider id. Each entry holds the owning pool, the platform machine id, and a
    /// private IP built from the counter.
    /// </summary>
    public readonly Dictionary<string, (string Pool, string Machine, string Ip)> Instances = [];
    public readonly List<string> Destroyed = [];
    /// <summary>
    /// When set, every provider call throws MachineProviderException with this kind before doing
    /// anything.
    /// </summary>
    public MachineProviderFailureKind? Refuse;
    /// <summary>
    /// Pre-incremented, so the first instance is "i-1", and ids are not reused after a destroy.
    /// </summary>
    int _next;
    public string Name => name;
    void Check() { if (Refuse is { } k) throw new MachineProviderException(k, "refused"); }
    public Task<ProviderMachineRef> CreateAsync(MachineCreateSpec spec, CancellationToken ct)
    {
        Check();
        var id = "i-" + ++_next;
        Instances[id] = (spec.PoolId, spec.MachineId, "10.0.0." + _next);
        return Task.FromResult(new ProviderMachineRef(id, spec.MachineId));
    }
    public Task<ProviderMachineInspection> InspectAsync(string providerMachineId, CancellationToken ct)
    {
        Check();
        // Unknown ids yield null rather than an exception.
        return Task.FromResult(Instances.TryGetValue(providerMachineId, out var i) ? new ProviderMachineInspection(providerMachineId, "running", i.Ip, 1000) : null!);
    }
    public Task DestroyAsync(string providerMachineId, CancellationToken ct)
    {
        Check();
        // The id is logged even if no such instance exists.
        Destroyed.Add(providerMachineId);
        Instances.Remove(providerMachineId);
        return Task.CompletedTask;
    }
    public Task<IReadOnlyList<ProviderMachineRef>> ListAsync(string poolId, CancellationToken ct)
    {
        Check();
        // Returns only the instances created for this pool.
        return Task.FromResult<IReadOnlyList<ProviderMachineRef>>(Instances.Where(i => i.Value.Pool == poolId).Select(i => new ProviderMachineRef(i.Key, i.Value.Machine)).ToList());
    }
}

/// <summary>
/// Serves as both registrar and reachability probe, and reports every address as reachable.
/// </summary>
sealed class FakeDns : IMachineDnsRegistrar, IMachineReachabilityProbe
{
    public readonly Dictionary<string, string> Names = [];
    public bool Fail;
    public string Zone => "Pools.Example.";
    public Task RegisterAsync(string machineId, string publicIp, CancellationToken ct)
    {
        // Fail makes registration throw HttpRequestException, as a failed HTTP call would.
        // Unregistering and probing are unaffected.
        if (Fail) throw new HttpRequestException("dns down");
        Names[machineId] = publicIp;
        return Task.CompletedTask;
    }
    /// <summary>
    /// poolId is ignored; removal is by machine id only.
    /// </summary>
    public Task UnregisterAsync(string poolId, string machineId, CancellationToken ct) { Names.Remove(machineId); return Task.CompletedTask; }
    public Task<bool> IsReachableAsync(string publicIp, CancellationToken ct) => Task.FromResult(true);
}

sealed class FakeCertificates : IPoolCertificateStore, IPoolCertificateIssuer
{
    public readonly Dictionary<string, PoolCertificateRecord> Rows = [];
    public Exception? IssueFails;
    public readonly List<string> Orders = [];
    public Task<PoolCertificateRecord?> GetAsync(string domain, CancellationToken ct) => Task.FromResult(Rows.GetValueOrDefault(domain));
    public Task<IReadOnlyList<string>> ListDomainsAsync(CancellationToken ct) => Task.FromResult<IReadOnlyList<string>>(Rows.Keys.ToList());
    public Task SaveIssuedAsync(string domain, IssuedPoolCertificate issued, DateTime at, CancellationToken ct)
    {
        // A successful save writes a fresh record, so fields such as the failure count and last
        // error start at their defaults.
        Rows[domain] = new PoolCertificateRecord { Domain = domain, CertificateChainPem = issued.CertificateChainPem, PrivateKeyPem = issued.PrivateKeyPem, NotAfter = issued.NotAfter, IssuedAt = at };
        return Task.CompletedTask;
    }
    public Task RecordFailureAsync(string domain, string errorKind, DateTime at, DateTime nextAttemptAt, CancellationToken ct)
    {
        // A first failure creates a bare record. The with expression builds a new record, and
        // Failures counts up by one per call.
        var row = Rows.GetValueOrDefault(domain) ?? new PoolCertificateRecord { Domain = domain };
        Rows[domain] = row with { LastError = errorKind, LastAttemptAt = at, NextAttemptAt = nextAttemptAt, Failures = row.Failures + 1 };
        return Task.CompletedTask;
    }
    public Task DeleteAsync(string domain, CancellationToken ct) { Rows.Remove(domain); return Task.CompletedTask; }
    public Task<IssuedPoolCertificate> IssueAsync(string wildcardName, string challengeName, CancellationToken ct)
    {
        // The order is logged before IssueFails is checked, so failed attempts also appear in
        // Orders.
        Orders.Add(wildcardName + " " + challengeName);
        if (IssueFails is not null) throw IssueFails;
        // Returns fixed chain and key text with a fixed NotAfter.
        return Task.FromResult(new IssuedPoolCertificate("CHAIN", "KEY", new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc)));
    }
}

sealed class FakeImages : IServerImageRegistry
{
    public readonly List<ServerImageTagInfo> Tags = [];
    public readonly List<string> Deleted = [];
    /// <summary>
    /// The registry host and repository name are derived from the project id, and the same pair
    /// appears on issued credentials.
    /// </summary>
    public ServerImageRepositoryRef RepositoryFor(string projectId) => new("reg.example", "psv-" + projectId);
    public Task EnsureRepositoryAsync(string projectId, CancellationToken ct) => Task.CompletedTask;
    public Task<IReadOnlyList<string>> ListProjectsAsync(CancellationToken ct) => Task.FromResult<IReadOnlyList<string>>(["prj_1"]);
    /// <summary>
    /// Every project sees the same tags. The list is copied, so later changes to Tags do not reach
    /// a returned list.
    /// </summary>
    public Task<IReadOnlyList<ServerImageTagInfo>> ListTagsAsync(string projectId, CancellationToken ct) => Task.FromResult<IReadOnlyList<ServerImageTagInfo>>(Tags.ToList());
    public Task<ServerImageManifest> GetManifestAsync(string projectId, string image, string tag, CancellationToken ct)
        => Task.FromResult(Tags.FirstOrDefault(t => t.Image == image && t.Tag == tag) is { } t ? new ServerImageManifest(t.Digest, t.Architectures, t.SizeBytes) : null!);
    public Task<bool> DeleteTagAsync(string projectId, string image, string tag, CancellationToken ct)
    {
        // The request is logged whether or not a tag matched, and the result says whether one did.
        Deleted.Add($"tag {image}:{tag}");
        return Task.FromResult(Tags.RemoveAll(t => t.Image == image && t.Tag == tag) > 0);
    }
    public Task<bool> DeleteVersionAsync(string projectId, string image, string digest, CancellationToken ct)
    {
        Deleted.Add($"version {image}@{digest}");
        // Removes every tag of the image that points at that digest.
        return Task.FromResult(Tags.RemoveAll(t => t.Image == image && t.Digest == digest) > 0);
    }
    /// <summary>
    /// Nothing is ever pruned.
    /// </summary>
    public Task<IReadOnlyList<ServerImageVersionRef>> PruneUntaggedAsync(string projectId, DateTime uploadedBefore, IReadOnlySet<string> keep, CancellationToken ct) => Task.FromResult<IReadOnlyList<ServerImageVersionRef>>([]);
    public Task<ServerImageCredential> IssueCredentialAsync(string projectId, CancellationToken ct) => Task.FromResult(new ServerImageCredential("reg.example", "psv-" + projectId, "oauth2accesstoken", "s3cret", new DateTime(2026, 1, 1, 1, 0, 0, DateTimeKind.Utc)));
}
