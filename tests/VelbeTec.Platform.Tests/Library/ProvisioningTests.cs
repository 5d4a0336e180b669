/*
 * Drives the machine pool services against in-memory fakes. The pool service declares and destroys
 * pools, and the reconciler buys, names, drains and destroys provider instances. Side services
 * stop spend, gate images, issue certificates and serve booting machines. The fakes are fields, so
 * every service built within one test reads and writes the same pool, machine, room, DNS and
 * certificate rows, and the tests inspect those rows directly. The clock stays at T0 unless a call
 * passes a later time.
 */
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Matchmaking;
using VelbeTec.Platform.Application.Provisioning;
using VelbeTec.Platform.Domain.Provisioning;
using VelbeTec.Platform.Tests.Library.Fakes;

namespace VelbeTec.Platform.Tests.Library;

/// <summary>L4-L7: machine pools are declared, reconciled against a provider, booted and served
/// their certificate and image.</summary>
public class ProvisioningTests
{
    /// <summary>
    /// Fixed clock shared by every service, so timestamps and windows come out exact.
    /// </summary>
    static readonly DateTime T0 = new(2026, 1, 5, 12, 0, 0, DateTimeKind.Utc);
    static readonly OperatorRef Op = new("usr_1", "Ops", "ops@example.com");

    readonly FakePools _pools = new();
    readonly FakeMachines _machines = new();
    readonly FakeRooms _rooms = new();
    readonly FakeCluster _cluster = new();
    readonly FakeProvider _provider = new();
    readonly FakeDns _dns = new();
    readonly FakeCertificates _certs = new();

    /// <summary>
    /// Each call builds a new service over the shared fakes, so only the fakes carry state between
    /// calls.
    /// </summary>
    MachinePoolService Pools() => new(_pools.Port, _machines.Port, _rooms.Port, _cluster, now: () => T0,
        providers: new MachineProviderRegistry([_provider]));

    /// <summary>
    /// The DNS fake serves as both the reachability check and the name registry. Deployment records
    /// are wired in only when a test passes them.
    /// </summary>
    MachinePoolReconciler Reconciler(MachineRetirementMode mode = MachineRetirementMode.Automatic, FakeDeployments? deployments = null)
        => new(_pools.Port, _machines.Port, _rooms.Port, new MachineProviderRegistry([_provider]), reachability: _dns, dns: _dns,
               retirement: mode, deployments: deployments?.Port);

    async Task<MachinePool> PutPool(int size)
    {
        // Creates or updates the arena pool on point fra-1 with the given size, 8 rooms per
        // machine and image v1, then returns the stored row.
        var outcome = await Pools().PutAsync("prj_1", "dev", "arena", "fra-1", new(size, 8, "v1"), Op, null, default);
        return _pools.Rows[outcome.Pool.Id];
    }

    PoolMachine Machine(MachinePool pool, string state, string? instance = null)
    {
        // Inserts a machine row directly, bypassing the reconciler, stamped with the pool's
        // current version. A null instance means the machine has no provider machine yet.
        var m = new PoolMachine { Id = PoolIds.NewMachineId(), PoolId = pool.Id, ProjectId = "prj_1", Env = "dev", State = state, ProviderMachineId = instance, PoolVersion = pool.Version, RequestedAt = T0 };
        _machines.Rows.Add(m.Id, m);
        return m;
    }

    [Fact]
    public async Task A_pool_is_created_on_an_offered_point_and_updated_under_its_stored_facts()
    {
        // Whitespace around the point and the image version is trimmed. The point gives the
        // region, the provider is taken from the cluster at creation, and the version starts at 1.
        var created = await Pools().PutAsync("prj_1", "dev", "arena", " fra-1 ", new(2, 8, " v1 "), Op, null, default);
        Assert.Equal((true, "eu-central", "in-memory", "v1", 1), (created.Created, created.Pool.Region, created.Pool.Provider, created.Pool.ImageVersion, created.Pool.Version));

        _cluster.Provider = "hetzner"; // a later cluster change does not block the existing pool
        // A second put updates the same row to size 3 and bumps the version to 2, even though the
        // cluster now names another provider.
        var updated = await Pools().PutAsync("prj_1", "dev", "arena", "fra-1", new(3, 8, "v1"), Op, null, default);
        Assert.Equal((false, 3, 2), (updated.Created, updated.Pool.DesiredSize, updated.Pool.Version));

        // An explicit provider that differs from the stored one is refused, and so is the same
        // pool on another point.
        await Assert.ThrowsAsync<DomainException>(() => Pools().PutAsync("prj_1", "dev", "arena", "fra-1", new(3, 8, "v1", Provider: "aws"), Op, null, default));
        await Assert.ThrowsAsync<DomainException>(() => Pools().PutAsync("prj_1", "dev", "arena", "ams-1", new(1, 8, "v1"), Op, null, default));
        // Every bad field is reported together, keyed by field name.
        var invalid = await Assert.ThrowsAsync<DomainException>(() => Pools().PutAsync("prj_1", "dev", "arena", "fra-1", new(65, 0, " ", Tariff: 7), Op, null, default));
        Assert.Equal(["desired_size", "image_version", "rooms_per_machine", "tariff"], invalid.Errors!.Keys.Order());
    }

    [Fact]
    public async Task Destroy_is_refused_while_rooms_run_on_live_machines_and_under_manual_retirement()
    {
        var pool = await PutPool(1);
        var m = Machine(pool, "in_rotation", "i-9");
        _rooms.Add(new RoomScope("prj_1", "dev", "arena"), "r1", machine: m.Id);
        // A room on a live machine blocks destroy with the pool_in_use code.
        Assert.Equal("pool_in_use", (await Assert.ThrowsAsync<DomainException>(() => Pools().DestroyAsync("prj_1", "dev", "arena", "fra-1", Op, null, default))).Code);

        _rooms.Rooms.Clear();
        _cluster.MachineRetirement = MachineRetirementMode.Manual;
        // With no rooms, manual retirement still refuses. Under automatic retirement, destroy only
        // marks the pool destroying and leaves removal to the reconciler.
        await Assert.ThrowsAsync<DomainException>(() => Pools().DestroyAsync("prj_1", "dev", "arena", "fra-1", Op, null, default));
        _cluster.MachineRetirement = MachineRetirementMode.Automatic;
        await Pools().DestroyAsync("prj_1", "dev", "arena", "fra-1", Op, null, default);
        Assert.Equal("destroying", _pools.Rows[pool.Id].Phase);
    }

    [Fact]
    public async Task Spend_stop_shrinks_pools_reports_what_still_bills_and_refuses_a_release_that_would_orphan_one()
    {
        var pool = await PutPool(2);
        Machine(pool, "in_rotation", "i-1");
        var dead = Machine(pool, "dead");
        (dead.BootingAt, dead.DeadAt) = (T0.AddHours(-10), T0.AddHours(-1.5));
        // Over the last 4 hours, the dead machine ran from 10 hours ago until 1.5 hours ago,
        // giving 2.5 hours. The other machine has no boot time and adds nothing. In the last hour
        // the dead machine has no billable span, so both bounds are null.
        Assert.Equal(2.5, MachineConsumption.TotalHours(_machines.Rows.Values, T0.AddHours(-4), T0));
        Assert.Equal((null, null, 0.0), MachineConsumption.BillableWithin(dead, T0.AddHours(-1), T0));
        _cluster.MachineRetirement = MachineRetirementMode.Manual;
        // Spend stop runs under manual retirement here, so it can shrink pools but not remove
        // instances.
        var stop = new MachinePoolSpendStop(_pools.Port, _machines.Port, _cluster, () => T0);

        // Stopping sets the desired size to 0, bumping the version to 2, and reports the pool as
        // still billing with its one live machine; the dead one is not counted. Releasing the game
        // server or the project is refused while machines remain.
        var billable = Assert.Single(await stop.StopAsync("prj_1", "dev", default));
        Assert.Equal(1, billable.LiveMachines);
        Assert.Equal((0, 2), (_pools.Rows[pool.Id].DesiredSize, _pools.Rows[pool.Id].Version));
        await Assert.ThrowsAsync<DomainException>(() => stop.ReleaseForDeletedGameServerAsync("prj_1", "dev", "arena", default));
        await Assert.ThrowsAsync<DomainException>(() => stop.EnsureProjectReleasableAsync("prj_1", "Game", default));

        // Once no machine rows remain, release marks the pool destroying and the environment
        // passes its release check.
        _machines.Rows.Clear();
        await stop.ReleaseForDeletedGameServerAsync("prj_1", "dev", "arena", default);
        Assert.Equal("destroying", _pools.Rows[pool.Id].Phase);
        await stop.EnsureEnvReleasableAsync("prj_1", "dev", default);
    }


    [Fact]
    public async Task The_image_gate_resolves_a_pushed_version_and_refuses_a_missing_or_foreign_build()
    {
        var registry = new FakeImages();
        // Tag v1 is built for amd64 and arm64, while tag arm is built only for arm64. The gate
        // returns the digest of a usable tag and refuses the arm-only one. A missing tag is
        // refused with image_version_not_found, and an unconfigured gate refuses any request.
        registry.Tags.AddRange([new("arena", "v1", "sha256:a", ["amd64", "arm64"], 10, T0), new("arena", "arm", "sha256:b", ["arm64"], 10, T0)]);
        var gate = new ImageVersionGate(registry);
        Assert.Equal("sha256:a", await gate.EnsureUsableAsync("prj_1", "hetzner", "arena", "v1", default));
        Assert.Equal("image_version_not_found", (await Assert.ThrowsAsync<DomainException>(() => gate.EnsureUsableAsync("prj_1", "hetzner", "arena", "v9", default))).Code);
        await Assert.ThrowsAsync<DomainException>(() => gate.EnsureUsableAsync("prj_1", "hetzner", "arena", "arm", default));
        await Assert.ThrowsAsync<DomainException>(() => ImageVersionGate.Unconfigured.EnsureUsableAsync("prj_1", "hetzner", "arena", "v1", default));
    }

    [Fact]
    public async Task Reconcile_buys_machines_until_the_pool_has_its_desired_size_and_names_them()
    {
        var pool = await PutPool(2);
        var rec = Reconciler();
        // One pass at T0 creates two instances and brings both machines to ready with a DNS name
        // each, leaving the pool active with no error.
        await rec.ReconcileAllAsync(T0, default);

        Assert.Equal(2, _provider.Instances.Count);
        Assert.All(_machines.Rows.Values, m => Assert.Equal("ready", m.State));
        Assert.Equal(2, _dns.Names.Count);
        Assert.Equal(("active", null), (_pools.Rows[pool.Id].Phase, _pools.Rows[pool.Id].LastError));

        // Shrinking drains the surplus and destroys its instance.
        _pools.Rows[pool.Id].DesiredSize = 1;
        // With desired size 1, the next pass drains one machine to dead and destroys its instance.
        await rec.ReconcileAllAsync(T0.AddMinutes(1), default);
        Assert.Single(_provider.Instances);
        Assert.Equal(["dead", "ready"], _machines.Rows.Values.Select(m => m.State).Order());
    }

    [Fact]
    public async Task After_a_restart_serving_machines_are_named_again_and_a_failed_registration_is_reported()
    {
        var pool = await PutPool(1);
        await Reconciler().ReconcileAllAsync(T0, default);
        var m = _machines.Rows.Values.Single();
        // Clearing the names and building a new reconciler mimics a restart, after which the
        // serving machine must be named again.
        _dns.Names.Clear();

        _dns.Fail = true;
        var restarted = Reconciler();
        await restarted.ReconcileAllAsync(T0, default);
        // While registration fails, the machine holds dns_not_registered and the pool stays
        // converging. The next pass clears both once registration succeeds.
        Assert.Equal(("dns_not_registered", "converging"), (m.LastError, _pools.Rows[pool.Id].Phase));

        _dns.Fail = false;
        await restarted.ReconcileAllAsync(T0, default);
        Assert.Equal("10.0.0.1", _dns.Names[m.Id]);
        Assert.Equal((null, "active"), (m.LastError, _pools.Rows[pool.Id].Phase));
    }

    [Fact]
    public async Task A_provider_that_cannot_list_or_create_holds_the_pool_with_its_error()
    {
        var pool = await PutPool(1);
        // With quota refused, the pool is held converging with the provider error, and the
        // requested machine row carries the same error.
        _provider.Refuse = MachineProviderFailureKind.QuotaExceeded;
        await Reconciler().ReconcileAllAsync(T0, default);
        Assert.Equal(("converging", "quota_exceeded"), (_pools.Rows[pool.Id].Phase, _pools.Rows[pool.Id].LastError));
        Assert.Equal("quota_exceeded", _machines.Rows.Values.Single().LastError);

        // A provider name missing from the registry yields provider_not_configured.
        // RetireMachineAsync returns that code instead of throwing.
        _pools.Rows[pool.Id].Provider = "gone";
        await Reconciler().ReconcileAllAsync(T0, default);
        Assert.Equal("provider_not_configured", _pools.Rows[pool.Id].LastError);
        Assert.Equal("provider_not_configured", await Reconciler().RetireMachineAsync(_pools.Rows[pool.Id], "x", T0, default));
    }

    [Fact]
    public async Task Untracked_instances_are_destroyed_only_under_automatic_retirement()
    {
        var pool = await PutPool(0);
        // An instance labelled with the pool but carrying an unknown machine id counts as
        // untracked.
        _provider.Instances["i-stray"] = (pool.Id, "mch_unknown", "10.9.9.9");

        // Manual retirement keeps the untracked instance and records untracked_instances_kept. The
        // default automatic reconciler later destroys it.
        await Reconciler(MachineRetirementMode.Manual).ReconcileAllAsync(T0, default);
        Assert.Equal("untracked_instances_kept", _pools.Rows[pool.Id].LastError);
        Assert.Contains("i-stray", _provider.Instances.Keys);

        // The keeping wrapper refuses a destroy even under an automatic reconciler.
        var kept = InstanceKeepingMachineProvider.For(_provider, MachineRetirementMode.Manual);
        Assert.Equal("machine_retirement_manual", (await Assert.ThrowsAsync<MachineProviderException>(() => kept.DestroyAsync("i-stray", default))).ErrorCode);

        await Reconciler().ReconcileAllAsync(T0, default);
        Assert.Empty(_provider.Instances);
    }

    [Fact]
    public async Task A_destroying_pool_drains_retires_its_records_and_is_deleted_once_nothing_is_left()
    {
        var pool = await PutPool(1);
        // One machine has booted and has an instance, while the other was only requested. Both
        // have deployment records, and a room runs on the booted one.
        var booted = Machine(pool, "in_rotation", "i-1");
        var never = Machine(pool, "requested");
        _provider.Instances["i-1"] = (pool.Id, booted.Id, "10.0.0.1");
        var records = new FakeDeployments();
        foreach (var (m, state) in new[] { (booted, DeploymentState.Registered), (never, DeploymentState.Launched) })
            records.Launches[m.Id] = new("prj_1", "dev", "arena", m.Id, null, "eu-central", state, LaunchOrigin.Server, T0, null, null, "platform-pooled");
        _rooms.Add(new RoomScope("prj_1", "dev", "arena"), "r1", machine: booted.Id);
        _pools.Rows[pool.Id].Phase = "destroying";

        var rec = Reconciler(deployments: records);
        // One pass over a destroying pool clears its rooms and destroys the instance. It marks
        // every deployment record dead, including the one for the never-booted machine, and
        // deletes the pool row.
        await rec.ReconcileAllAsync(T0, default);

        Assert.Empty(_rooms.Rooms);
        Assert.Contains("i-1", _provider.Destroyed);
        Assert.Empty(_provider.Instances);
        Assert.All(records.Launches.Values, r => Assert.Equal(DeploymentState.Dead, r.State));
        Assert.False(_pools.Rows.ContainsKey(pool.Id));
    }

    [Fact]
    public async Task A_pool_certificate_is_issued_through_the_issuer_then_a_failure_is_recorded_with_its_retry_time()
    {
        await PutPool(1);
        // The domain is given with capitals and a trailing dot, and the certificate is stored
        // under the lowercased name without the dot.
        var svc = new PoolCertificateService(_pools.Port, _certs, _certs, "Pools.Example.");
        _certs.Rows["old.example"] = new() { Domain = "old.example" };

        // The first sweep orders the wildcard with its challenge name, issues one certificate and
        // removes the unrelated old.example row. A second sweep at T0 issues nothing.
        Assert.Equal(1, await svc.SweepAsync(T0, default));
        Assert.Equal(["*.pools.example _acme-challenge.pools.example"], _certs.Orders);
        Assert.True(_certs.Rows["pools.example"].ServesAt(T0));
        Assert.False(_certs.Rows.ContainsKey("old.example"));
        Assert.Equal(0, await svc.SweepAsync(T0, default)); // still far from renewal

        // Inside the renewal window the order fails: the first retry waits FirstRetry, the
        // authority's later word wins, and nothing is ordered before the retry time.
        var renewAt = new DateTime(2026, 3, 10, 0, 0, 0, DateTimeKind.Utc);
        // A failing order records issuance_failed, one failure and a retry five minutes later,
        // while the existing certificate keeps serving.
        _certs.IssueFails = new HttpRequestException("acme down");
        Assert.Equal(0, await svc.SweepAsync(renewAt, default));
        var failed = _certs.Rows["pools.example"];
        Assert.Equal(("issuance_failed", renewAt.AddMinutes(5), 1), (failed.LastError, failed.NextAttemptAt, failed.Failures));
        Assert.True(failed.ServesAt(renewAt));

        _certs.IssueFails = new PoolCertificateException(PoolCertificateErrors.AcmeRefused, "rate limited", retryAfter: renewAt.AddDays(1));
        // Four minutes later the retry time has not come, so no order is sent. The order count
        // stays at 2: the first issue plus the failed attempt. At five minutes the order is
        // refused with a retry time one day out, and that replaces the ten-minute backoff for a
        // second failure.
        Assert.Equal(0, await svc.SweepAsync(renewAt.AddMinutes(4), default));
        Assert.Equal(2, _certs.Orders.Count);
        Assert.Equal(0, await svc.SweepAsync(renewAt.AddMinutes(5), default));
        Assert.Equal(("acme_refused", renewAt.AddDays(1), 2), (_certs.Rows["pools.example"].LastError, _certs.Rows["pools.example"].NextAttemptAt, _certs.Rows["pools.example"].Failures));
        // The asserted delays fit five minutes doubled per failure and capped at 360. Failure 7
        // gives 5 × 64 = 320, and failure 8 would give 640, so it is capped.
        Assert.Equal([5, 10, 320, 360, 360], new[] { 1, 2, 7, 8, 100 }.Select(f => PoolCertificatePolicy.Default.RetryAfter(f).TotalMinutes));
    }


    [Fact]
    public async Task A_booting_machine_reports_its_start_gets_its_tls_material_and_pull_credential()
    {
        var pool = await PutPool(1);
        var m = Machine(pool, "booting", "i-1");
        var reports = new MachineStartupReportService(_machines.Port, now: () => T0);
        var tls = new MachineTlsMaterialService(_machines.Port, _pools.Port, _certs, "Pools.Example.", () => T0);
        var creds = new MachineImageCredentialService(_machines.Port, _pools.Port, new FakeImages());

        // Report detail is cut to 4096 characters, and TLS material is refused until the pool
        // certificate exists.
        await reports.RecordAsync("prj_1", "dev", m.Id, new("docker", "ok", Detail: new string('x', 5000)), default);
        Assert.Equal(4096, _machines.Rows[m.Id].StartupReports.Single().Detail!.Length);
        Assert.Equal("pool_tls_not_ready", (await Assert.ThrowsAsync<DomainException>(() => tls.GetAsync("prj_1", "dev", m.Id, default))).Code);

        await new PoolCertificateService(_pools.Port, _certs, _certs, "pools.example").SweepAsync(T0, default);
        // After a sweep, the machine's public host is its id lowercased with underscores turned to
        // hyphens, under the pool domain.
        var material = await tls.GetAsync("prj_1", "dev", m.Id, default);
        Assert.Equal(($"{m.Id.ToLowerInvariant().Replace('_', '-')}.pools.example", "CHAIN"), (material.PublicHost, material.CertificateChainPem));
        var credential = await creds.IssueAsync("prj_1", "dev", m.Id, default);
        Assert.Equal("reg.example/psv-prj_1/arena:v1", credential.ImageRef);

        // A failed image pull sends the machine to draining with startup_failed. Credentials are
        // scoped by project, so another project gets 404. An unknown phase and status are reported
        // as field errors.
        await reports.RecordAsync("prj_1", "dev", m.Id, new("image_pull", "failed", 125), default);
        Assert.Equal(("draining", "startup_failed"), (_machines.Rows[m.Id].State, _machines.Rows[m.Id].LastError));
        Assert.Equal(404, (await Assert.ThrowsAsync<DomainException>(() => creds.IssueAsync("prj_2", "dev", m.Id, default))).Status);
        var bad = await Assert.ThrowsAsync<DomainException>(() => reports.RecordAsync("prj_1", "dev", "nope", new("inspect", "observed"), default));
        Assert.Equal(["phase", "status"], bad.Errors!.Keys.Order());
    }

    [Fact]
    public async Task Server_images_list_with_usage_and_a_tag_in_use_is_never_deleted()
    {
        var pool = await PutPool(1);
        var registry = new FakeImages();
        // Three tags an hour apart: v1 is amd64 only, while latest and v2 share digest b.
        registry.Tags.AddRange(
        [
            new("arena", "v1", "sha256:a", ["amd64"], 10, T0), new("arena", "latest", "sha256:b", ["amd64", "arm64"], 10, T0.AddHours(1)),
            new("arena", "v2", "sha256:b", ["arm64", "ppc64le"], 10, T0.AddHours(2)),
        ]);
        var svc = new ServerImageService(registry, _pools.Port, _machines.Port, now: () => T0);

        // Tags are listed newest first with architecture labels. Tag v1 is in use by the dev pool,
        // whose image version it is.
        var list = await svc.ListAsync("prj_1", default);
        var tags = list.Images.Single().Tags;
        Assert.Equal(["v2", "latest", "v1"], tags.Select(t => t.Tag));
        Assert.Equal(["multi-without-amd64", "multi", "amd64"], tags.Select(t => t.Architecture));
        Assert.Equal(["dev"], tags[2].InUseBy);
        Assert.StartsWith("docker login -u oauth2accesstoken", (await svc.IssueCredentialsAsync("prj_1", Op, default)).LoginCommand);

        // A tag in use is never deleted. Deleting v2 removes just the tag, because latest still
        // points at its build. Deleting latest then removes the build by digest, and deleting it a
        // second time is refused.
        Assert.Equal("image_version_in_use", (await Assert.ThrowsAsync<DomainException>(() => svc.DeleteTagAsync("prj_1", "arena", "v1", Op, default))).Code);
        await svc.DeleteTagAsync("prj_1", "arena", "v2", Op, default);   // another tag keeps its build
        await svc.DeleteTagAsync("prj_1", "arena", "latest", Op, default); // the last tag takes the build along
        Assert.Equal(["tag arena:v2", "version arena@sha256:b"], registry.Deleted);
        await Assert.ThrowsAsync<DomainException>(() => svc.DeleteTagAsync("prj_1", "arena", "latest", Op, default));
        // Without a registry the service refuses to list.
        await Assert.ThrowsAsync<DomainException>(() => new ServerImageService(null, _pools.Port, _machines.Port).ListAsync("prj_1", default));
    }

    [Fact]
    public async Task Retention_removes_the_oldest_tags_beyond_the_cap_but_keeps_referenced_and_pinned_builds()
    {
        var pool = await PutPool(1);
        // The pool pins digest sha256:pinned, and a running process uses old-proc.
        _pools.Rows[pool.Id].ImageDigest = "sha256:pinned";
        var m = Machine(pool, "in_rotation", "i-1");
        m.Processes = [new() { DeploymentId = "d1", ImageVersion = "old-proc" }];
        var registry = new FakeImages();
        // Tags are created an hour apart in this order, so the list runs from oldest to newest.
        // old-a and old-b share one digest.
        string[] oldestFirst = ["old-proc", "old-a", "old-b", "old-pinned", "v1", "new"];
        for (var i = 0; i < oldestFirst.Length; i++)
            registry.Tags.Add(new("arena", oldestFirst[i], oldestFirst[i] switch { "old-a" or "old-b" => "sha256:ab", "old-pinned" => "sha256:pinned", _ => "sha256:" + i }, ["amd64"], 1, T0.AddHours(i)));
        var svc = new ServerImageService(registry, _pools.Port, _machines.Port, new ServerImagesOptions { MaxTagsPerImage = 2 }, now: () => T0);

        // With a cap of 2, v1 and new are the newest and stay. old-proc is kept for its running
        // process. old-a and old-b go together with their shared build, while old-pinned loses
        // only its tag because the pool pins its build, giving 3 removed tags.
        Assert.Equal(3, await svc.RunRetentionAsync(default));
        Assert.Equal(["old-proc", "v1", "new"], registry.Tags.Select(t => t.Tag));
        Assert.Equal(["tag arena:old-pinned", "version arena@sha256:ab"], registry.Deleted);
    }
}
