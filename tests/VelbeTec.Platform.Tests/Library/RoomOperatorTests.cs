/*
 * Tests for RoomOperatorActionsService, which closes rooms and removes participants, and for
 * InMatchParticipationGate, which decides whether a player is in a live room. Each test builds a
 * World of in-memory rooms, seats, server gateway and audit log, seeds rooms through Room, and
 * gets a service from Actions whose clock is fixed at Now. The assertions then read the fakes
 * directly: room flags, remaining seats, the gateway's recorded calls and the audit rows.
 */
using System.Text.Json;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Matchmaking;
using VelbeTec.Platform.Tests.Library.Fakes;

namespace VelbeTec.Platform.Tests.Library;

/// <summary>L9: room operator actions and the in-match gate.</summary>
public class RoomOperatorTests
{
    /// <summary>
    /// Every room and seat is created in this scope, and Room copies its three values onto each
    /// participant so seat lookups match it.
    /// </summary>
    private static readonly RoomScope Scope = new("prj_1", "prod", "arena");
    /// <summary>
    /// The service clock returns this value, so an audit row's At can be compared exactly with
    /// Now.UtcDateTime.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2025, 3, 1, 12, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// Its id comes back as the audit UserId, and its third value comes back as the "by" field of
    /// the audit detail.
    /// </summary>
    private static readonly OperatorRef Actor = new("u_1", "Ada", "ada@studio.test");

    /// <summary>
    /// One World per test, so rooms, seats, gateway calls and audit rows never leak between tests.
    /// </summary>
    private sealed class World
    {
        public readonly FakeRooms Rooms = new();
        public readonly FakeParticipants Seats = new();
        public readonly FakeOperatorGateway Gateway = new();
        public readonly FakeAudit Audit = new();

        /// <summary>
        /// Adds the room under Scope with the given server instance (null for a room with no
        /// server) and Open flag, seats each listed player, and returns this so calls chain.
        /// </summary>
        public World Room(string name, string? instanceId, bool open = true, params string[] players)
        {
            Rooms.Add(Scope, name, instanceId).Open = open;
            foreach (var p in players) Seats.Seats.Add(new RoomParticipant { ProjectId = "prj_1", Env = "prod", FunctionSlug = "arena", RoomName = name, PlayerId = p });
            return this;
        }

        /// <summary>
        /// With gateway: false the service has no gateway, which the close test shows yields
        /// "not_supported". The project fake supplies "org_1", which audit rows carry as OrgId.
        /// </summary>
        public RoomOperatorActionsService Actions(bool gateway = true) => new(Rooms.Port, Seats.Port, new FakeMatchmaking(Rooms).Port,
            gateway ? Gateway : null, TimeSpan.FromSeconds(3), Audit.Port, new FakeProjects("org_1").Port, () => Now);
    }

    [Fact]
    public async Task Operator_close_closes_the_room_relays_to_its_server_and_records_one_audit_row()
    {
        var world = new World().Room("r1", "m1", true, "p1", "p2");

        var result = await world.Actions().CloseRoomAsync(Scope, "r1", Actor, default);

        // Two seated players give a player count of 2, and "confirmed" is the server's
        // acknowledgment through the gateway.
        Assert.Equal(new OperatorRoomCloseResult(2, "confirmed"), result);
        Assert.True(world.Rooms.Rooms[0].Closing);
        // A confirmed close leaves nothing held as closing.
        Assert.Empty(world.Rooms.HeldClosing);
        Assert.Equal(["close r1 on m1"], world.Gateway.Calls);
        var audit = Assert.Single(world.Audit.Events);
        Assert.Equal(("org_1", RoomOperatorActionsService.RoomClosedAction, "r1", "u_1", Now.UtcDateTime), (audit.OrgId, audit.Action, audit.Target, audit.UserId, audit.At));
        var detail = JsonDocument.Parse(audit.Detail!).RootElement;
        Assert.Equal((2, "confirmed", "ada@studio.test"), (detail.GetProperty("players").GetInt32(), detail.GetProperty("server").GetString(), detail.GetProperty("by").GetString()));
    }

    [Fact]
    public async Task An_unconfirmed_close_holds_the_closing_room_while_it_heartbeats()
    {
        // "silent" has a server that will not answer, and "hostless" has no server at all.
        var world = new World().Room("silent", "m1").Room("hostless", null);
        world.Gateway.Ack = RoomServerAck.NoResponse;

        Assert.Equal("no_response", (await world.Actions().CloseRoomAsync(Scope, "silent", Actor, default)).Server);
        Assert.Equal("not_supported", (await world.Actions().CloseRoomAsync(Scope, "hostless", Actor, default)).Server);
        // This is a separate world without a gateway, so it adds nothing to the counts checked
        // below.
        Assert.Equal("not_supported", (await new World().Room("r", "m1").Actions(gateway: false).CloseRoomAsync(Scope, "r", Actor, default)).Server);
        // Both unconfirmed closes are held, in the order they were made.
        Assert.Equal(["silent", "hostless"], world.Rooms.HeldClosing);
        // Only "silent" reached the gateway; a room with no instance is not relayed.
        Assert.Single(world.Gateway.Calls);
    }

    [Fact]
    public async Task Removing_a_participant_refuses_unknown_rooms_and_players_before_any_server_call_or_audit()
    {
        var world = new World().Room("r1", "m1", true, "p1");
        var actions = world.Actions();

        Assert.Equal("confirmed", (await actions.RemoveParticipantAsync(Scope, "r1", "p1", Actor, default)).Server);
        Assert.Empty(world.Seats.Seats);
        Assert.Equal(RoomOperatorActionsService.ParticipantRemovedAction, Assert.Single(world.Audit.Events).Action);

        // Both refusals throw DomainException. The second fails because p1 was already removed
        // above.
        Assert.Equal("room_not_found", (await Assert.ThrowsAsync<DomainException>(() => actions.RemoveParticipantAsync(Scope, "nope", "p1", Actor, default))).Code);
        Assert.Equal("participant_not_found", (await Assert.ThrowsAsync<DomainException>(() => actions.RemoveParticipantAsync(Scope, "r1", "p1", Actor, default))).Code);
        // Neither refusal wrote audit or called the server, so the counts are still those of the
        // first removal.
        Assert.Single(world.Audit.Events);
        Assert.Single(world.Gateway.Calls);
    }

    [Fact]
    public async Task Gate_admits_a_seated_player_and_binds_the_seat_to_the_first_connection()
    {
        // The room is seeded closed (open: false), yet the seated player is admitted below.
        var world = new World().Room("match", "m1", false, "p1");
        var now = Now;
        var gate = new InMatchParticipationGate(world.Seats.Port, world.Rooms.Port, () => now);

        // The first call with a connection id stores it on the seat. After that, another
        // connection is refused and a null connection is admitted, while an unseated player or
        // another env is refused.
        Assert.True(await gate.IsInLiveRoomAsync(Scope, "p1", "conn-a", default));
        Assert.Equal("conn-a", world.Seats.Seats[0].ConnectionId);
        Assert.False(await gate.IsInLiveRoomAsync(Scope, "p1", "conn-b", default));
        Assert.True(await gate.IsInLiveRoomAsync(Scope, "p1", null, default));
        Assert.False(await gate.IsInLiveRoomAsync(Scope, "p2", "conn-c", default));
        Assert.False(await gate.IsInLiveRoomAsync(Scope with { Env = "dev" }, "p1", "conn-a", default));
    }

    [Fact]
    public async Task Gate_caches_allows_for_its_ttl_but_rechecks_every_deny()
    {
        var world = new World().Room("match", "m1", true, "p1");
        var now = Now;
        // Allows are cached for 2 seconds. now is a captured local, so the test can move the
        // clock.
        var gate = new InMatchParticipationGate(world.Seats.Port, world.Rooms.Port, () => now, TimeSpan.FromSeconds(2));

        Assert.True(await gate.IsInLiveRoomAsync(Scope, "p1", "conn-a", default));
        world.Rooms.Rooms[0].Closing = true;
        // 1.9 s later is inside the ttl, so the cached allow still holds even though the room is
        // now closing.
        now = Now.AddSeconds(1.9);
        Assert.True(await gate.IsInLiveRoomAsync(Scope, "p1", "conn-a", default));
        // At exactly 2 s the entry has expired, and the recheck sees the closing room.
        now = Now.AddSeconds(2);
        Assert.False(await gate.IsInLiveRoomAsync(Scope, "p1", "conn-a", default));

        // This runs at the same instant as the deny, so the immediate allow shows the deny was not
        // cached.
        world.Room("next", "m2", true, "p1");
        Assert.True(await gate.IsInLiveRoomAsync(Scope, "p1", "conn-a", default));
    }
}
