/*
 * Exercises world map publishing, reconciliation into rooms and deletion against in-memory fakes.
 * Service and Reconciler are built over the same fake maps, slots and rooms, so what the service
 * writes the reconciler reads, and the reverse. The launcher fake wraps the rooms fake, so
 * launched rooms can show up there. The service reads time through the _now closure, while the
 * reconciler takes it as an argument to ReconcileAllAsync. Each test publishes a map first, then
 * reconciles, then checks launcher placements, slot rows and room Closing flags.
 */
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Matchmaking;
using VelbeTec.Platform.Application.WorldMaps;
using VelbeTec.Platform.Domain.Functions;
using VelbeTec.Platform.Tests.Library.Fakes;

namespace VelbeTec.Platform.Tests.Library;

/// <summary>L3: world maps are published, reconciled into rooms, and released.</summary>
public class WorldMapTests
{
    /// <summary>
    /// A fixed UTC instant lets the grace test use exact offsets from it.
    /// </summary>
    static readonly DateTime T0 = new(2026, 1, 5, 12, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Both the service and the reconciler get this grace, and the refused-launch test retries at
    /// exactly T0 + Grace.
    /// </summary>
    static readonly TimeSpan Grace = TimeSpan.FromMinutes(2);
    static readonly RoomScope Scope = new("prj_1", "dev", "arena");
    static readonly OperatorRef Op = new("usr_1", "Ops", "ops@example.com");

    readonly FakeWorldMaps _maps = new();
    readonly FakeSlots _slots = new();
    readonly FakeRooms _rooms = new();
    readonly FakeLauncher _launcher;
    DateTime _now = T0;

    /// <summary>
    /// The launcher needs _rooms, and a field initializer cannot refer to another instance field,
    /// so it is built here.
    /// </summary>
    public WorldMapTests() => _launcher = new FakeLauncher(_rooms);

    /// <summary>
    /// Both functions share prj_1/dev, but fn_1 is a game_server and fn_2 a cloud_function, which
    /// gives the 422 case.
    /// </summary>
    WorldMapService Service(WorldRoomCloser? closer = null) => new(_maps.Port, _slots.Port, _rooms.Port,
        new FakeFunctions(new CloudFunction { Id = "fn_1", ProjectId = "prj_1", Env = "dev", Kind = "game_server", Slug = "arena" },
                        new CloudFunction { Id = "fn_2", ProjectId = "prj_1", Env = "dev", Kind = "cloud_function", Slug = "score" }).Port,
        Grace, () => _now, closer);

    WorldMapReconciler Reconciler(WorldRoomCloser? closer = null) => new(_maps.Port, _slots.Port, _rooms.Port, _launcher, Grace, closer: closer);

    /// <summary>
    /// Chunks a, b and c form a line whose neighbour lists mirror each other, and " b " is padded
    /// to test trimming. A pop changes only west, so a test can alter exactly one server.
    /// </summary>
    static WorldMapPutRequest Map(string? popOfB = null) => new(
        [new("a", ["b"]), new(" b ", ["a", "c"]), new("c", ["b"])],
        [new("east", ["a", "b"]), new("west", ["c"], popOfB)]);

    [Fact]
    public async Task Publishing_the_same_map_again_keeps_its_revision_and_a_change_makes_the_next()
    {
        var svc = Service();
        var first = await svc.PutAsync("prj_1", "dev", "fn_1", Map(), Op, default);
        // The padded function id and the identical content give the same revision and hash, with
        // Created false.
        var again = await svc.PutAsync("prj_1", "dev", " fn_1 ", Map(), Op, default);
        var changed = await svc.PutAsync("prj_1", "dev", "fn_1", Map("fra-1"), Op, default);

        Assert.Equal((true, 1), (first.Created, first.Map.Revision));
        Assert.Equal((false, 1, first.Map.ContentHash), (again.Created, again.Map.Revision, again.Map.ContentHash));
        Assert.Equal((true, 2), (changed.Created, changed.Map.Revision));
        // The padded " b " comes back as "b".
        Assert.Equal(["a", "b", "c"], changed.Map.Chunks.Select(c => c.Id));
        Assert.All(changed.Map.Servers, s => Assert.Equal("vacant", s.State));
        // A map belongs to a game server only.
        Assert.Equal(422, (await Assert.ThrowsAsync<DomainException>(() => svc.PutAsync("prj_1", "dev", "fn_2", Map(), Op, default))).Status);
        // The prod environment has no fn_1, so this fails with 404 rather than 422.
        Assert.Equal(404, (await Assert.ThrowsAsync<DomainException>(() => svc.PutAsync("prj_1", "prod", "fn_1", Map(), Op, default))).Status);
    }

    [Fact]
    public async Task Reconcile_launches_each_vacant_server_adopts_its_room_and_relaunches_only_a_changed_one()
    {
        var svc = Service();
        await svc.PutAsync("prj_1", "dev", "fn_1", Map(), Op, default);
        var rec = Reconciler();

        // The first pass launches one room for east and one for west. The world_chunks attribute
        // joins the server's chunk ids with commas, giving "a,b" for east.
        await rec.ReconcileAllAsync(_now, default);
        Assert.Equal(2, _launcher.Placed.Count);
        Assert.Equal("east", WorldMapReconciler.ServerIdOfRoomName(_launcher.Placed[0].Room));
        Assert.Equal("a,b", _launcher.Placed[0].Attributes!.Value.GetProperty("world_chunks").GetString());
        await rec.ReconcileAllAsync(_now, default); // adopts the registered rooms, launches nothing new
        var map = await svc.GetAsync("prj_1", "dev", "fn_1", default);
        Assert.Equal(["serving", "serving"], map!.Servers.Select(s => s.State));
        Assert.Equal(2, _launcher.Placed.Count);

        // Only the server whose pop changed is relaunched; its old room is closed.
        var westRoom = map.Servers[1].RoomName!;
        await svc.PutAsync("prj_1", "dev", "fn_1", Map("fra-1"), Op, default);
        await rec.ReconcileAllAsync(_now, default);
        // Only one new placement, for west, is added, because east's chunks and pop did not
        // change.
        Assert.Equal(3, _launcher.Placed.Count);
        Assert.Equal("west", WorldMapReconciler.ServerIdOfRoomName(_launcher.Placed[2].Room));
        Assert.True(_rooms.Rooms.Single(r => r.RoomName == westRoom).Closing);
    }

    [Fact]
    public async Task A_refused_launch_is_recorded_and_retried_only_after_the_grace()
    {
        // One chunk with no server list still yields exactly one slot row.
        await Service().PutAsync("prj_1", "dev", "fn_1", new([new("a", null)]), Op, default);
        _launcher.Refuse = DomainException.Conflict("no_capacity", "no host has room");
        var rec = Reconciler();
        await rec.ReconcileAllAsync(T0, default);
        // The refusal is stored as "code: message".
        Assert.Equal("no_capacity: no host has room", _slots.Rows.Values.Single().LastError);

        _launcher.Refuse = null;
        // One second short of the grace nothing is launched. At exactly T0 + Grace the launch goes
        // ahead and LastError is cleared.
        await rec.ReconcileAllAsync(T0 + Grace - TimeSpan.FromSeconds(1), default);
        Assert.Empty(_launcher.Placed);
        await rec.ReconcileAllAsync(T0 + Grace, default);
        Assert.Single(_launcher.Placed);
        Assert.Null(_slots.Rows.Values.Single().LastError);
    }

    [Fact]
    public async Task Duplicate_and_orphan_rooms_are_closed_keeping_the_earliest_registered()
    {
        await Service().PutAsync("prj_1", "dev", "fn_1", new([new("a", null)]), Op, default);
        // Two rooms claim server a and are added out of order. The one registered at 1h is kept
        // over the one at 2h, whatever the order they were added in.
        var late = _rooms.Add(Scope, "wm-a-00000000000000bb", "i2", registeredAt: DateTimeOffset.UnixEpoch.AddHours(2));
        var early = _rooms.Add(Scope, "wm-a-00000000000000aa", "i1", registeredAt: DateTimeOffset.UnixEpoch.AddHours(1));
        // "gone" is no server of the map, so this room is an orphan. "lobby" lacks the wm- form
        // and is left alone.
        var orphan = _rooms.Add(Scope, "wm-gone-00000000000000cc", "i3");
        var other = _rooms.Add(Scope, "lobby", "i4");

        await Reconciler().ReconcileAllAsync(T0, default);

        Assert.Equal(early.RoomName, _slots.Rows.Values.Single().RoomName);
        Assert.Equal([false, true, true, false], new[] { early, late, orphan, other }.Select(r => r.Closing));
        Assert.Empty(_launcher.Placed);
    }

    /// <summary>
    /// Only a Confirmed acknowledgement avoids a process stop. NoResponse and NotSupported each
    /// lead to one stop.
    /// </summary>
    [Theory]
    [InlineData(RoomServerAck.Confirmed, 0)]
    [InlineData(RoomServerAck.NoResponse, 1)]
    [InlineData(RoomServerAck.NotSupported, 1)]
    public async Task Deleting_a_map_closes_its_rooms_and_stops_a_process_whose_server_did_not_confirm(RoomServerAck ack, int stops)
    {
        var stopGateway = new FakeStops();
        var closer = new WorldRoomCloser(_rooms.Port, new FakeOperatorGateway { Ack = ack }, stopGateway.Port);
        var svc = Service(closer);
        await svc.PutAsync("prj_1", "dev", "fn_1", new([new("a", null)]), Op, default);
        // With registration off, the test adds the launched room itself, giving it an instance and
        // a machine id.
        _launcher.Register = false;
        await Reconciler(closer).ReconcileAllAsync(T0, default);
        var room = _rooms.Add(Scope, _launcher.Placed[0].Room, "inst-1", "mch-1");

        Assert.True(await svc.DeleteAsync("prj_1", "dev", "fn_1", default));
        Assert.True(room.Closing);
        Assert.Equal(stops, stopGateway.Stopped.Count);
        Assert.Empty(_slots.Rows);
        // The map is already gone, so the second delete reports false.
        Assert.False(await svc.DeleteAsync("prj_1", "dev", "fn_1", default));
        // A room already closing belongs to another close.
        Assert.Null(await closer.CloseAsync(Scope, room.RoomName, default));
    }

    [Fact]
    public void Normalize_reports_every_structural_fault_of_a_declared_map()
    {
        // Normalize gathers every fault under its field key instead of stopping at the first. Here
        // chunk a lists itself and the unknown zz, a is declared twice, -x is rejected, c is given
        // to no server, b is claimed by two servers and s1 is repeated.
        var ex = Assert.Throws<DomainException>(() => WorldMapManifest.Normalize(new(
            [new("a", ["b", "a", "zz"]), new("b", []), new("a", null), new("-x", null), new("c", null)],
            [new("s1", ["a", "b"]), new("s2", ["b"]), new("s1", ["c"])])));
        // Keys are compared in ordinal order, so the expected list is sorted the same way.
        string[] fields = ["chunks", "chunks[0].neighbours", "chunks[2].id", "chunks[3].id", "servers", "servers[1].chunks", "servers[2].id"];
        Assert.Equal(fields, ex.Errors!.Keys.Order(StringComparer.Ordinal));
        Assert.Contains(ex.Errors["servers"], e => e.StartsWith("chunk 'c' is given to no server"));
        Assert.Contains(ex.Errors["chunks"], e => e.Contains("'b' does not list 'a'"));

        // A wm- name with only the hex part carries no server id. NewRoomName round-trips an id
        // that itself contains a hyphen.
        Assert.Null(WorldMapReconciler.ServerIdOfRoomName("wm-0123456789abcdef"));
        Assert.Equal("a-b", WorldMapReconciler.ServerIdOfRoomName(WorldMapReconciler.NewRoomName("a-b")));
    }
}
