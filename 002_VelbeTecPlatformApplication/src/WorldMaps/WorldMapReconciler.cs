/*
 * Brings the stored server slots of each current world map in line with the map and with the rooms
 * that are live, in five steps per map. The steps sync slots to the map's servers, read the live
 * rooms, adopt or close rooms by the server id in their names, push chunk assignments to serving
 * rooms, and launch rooms for vacant slots. Slot writes go through version-checked replaces and
 * inserts, so a write that loses a race is skipped, and the stored state is picked up again on a
 * later pass. The live-room dictionary is shared across the steps: rooms closed during adoption
 * are removed from it, so later steps neither push to them nor count them as serving.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Matchmaking;
using VelbeTec.Platform.Domain.WorldMaps;

namespace VelbeTec.Platform.Application.WorldMaps;

/// <summary>Drives a project's current world maps toward the right state: creates a vacant slot per map server, adopts the room a freshly launched one registered (persisting it, closing any duplicate launch's), reaps other orphan rooms, pushes each serving server its chunk assignment — its authored chunks plus the serving neighbours — and launches into every vacant server past the loss-recovery grace.</summary>
public sealed class WorldMapReconciler
{
    public const string RoomNamePrefix = "wm-";
    public const string ServerAttribute = "world_server";
    public const string ChunksAttribute = "world_chunks";
    public const string RevisionAttribute = "world_map_revision";
    /// <summary>
    /// Length of the hex token that ends every launched room name; NewRoomName fills half this many
    /// random bytes, and ServerIdOfRoomName relies on the same length to find where the server id
    /// ends.
    /// </summary>
    private const int RoomNameSuffixLength = 16;

    private readonly IWorldMapStore _maps;
    private readonly IWorldSlotStore _slots;
    private readonly IRoomRegistry _rooms;
    private readonly IPooledRoomLauncher _launcher;
    /// <summary>
    /// How long a launch stays "starting" before its slot counts as vacant again; it is also the
    /// wait before a failed launch is retried.
    /// </summary>
    private readonly TimeSpan _launchGrace;
    private readonly WorldRoomCloser _closer;
    private readonly ILogger _logger;
    private readonly IChunkAssignmentChannel? _channel;

    public WorldMapReconciler(
        IWorldMapStore maps, IWorldSlotStore slots, IRoomRegistry rooms, IPooledRoomLauncher launcher,
        TimeSpan launchGrace, IChunkAssignmentChannel? channel = null, WorldRoomCloser? closer = null,
        ILogger<WorldMapReconciler>? logger = null)
    {
        _maps = maps;
        _slots = slots;
        _rooms = rooms;
        _launcher = launcher;
        _launchGrace = launchGrace;
        _channel = channel;
        // Without an injected closer, a default one is built over the same room registry, so
        // closing rooms always works.
        _closer = closer ?? new WorldRoomCloser(rooms, null, null, null);
        _logger = logger ?? NullLogger<WorldMapReconciler>.Instance;
    }

    public async Task ReconcileAllAsync(DateTime now, CancellationToken ct)
    {
        var maps = await _maps.ListCurrentAsync(ct);
        foreach (var map in maps)
        {
            // Each map is reconciled on its own, so one map's failure is only logged and the rest
            // still run; cancellation is let through and ends the whole pass.
            try
            {
                await ReconcileAsync(map, now, ct);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError(ex, "World map reconcile failed: project={ProjectId} env={Env} game_server={Slug} revision={Revision}; will retry on next tick.",
                    map.ProjectId, map.Env, map.ExecutorSlug, map.Revision);
            }
        }
    }

    public async Task ReconcileAsync(WorldMap map, DateTime now, CancellationToken ct)
    {
        // The order matters: slots must match the map before rooms are matched to them, and
        // adoption must run before launching, so a room that has just registered is not launched a
        // second time.
        var scope = new RoomScope(map.ProjectId, map.Env, map.ExecutorSlug);
        var current = await SyncSlotsAsync(map, scope, ct);
        var live = await LiveRoomsAsync(scope, ct);
        current = await AdoptAndCloseAsync(scope, current, live, ct);
        await PushAsync(map, scope, current, live, ct);
        await LaunchVacantAsync(map, scope, current, live, now, ct);
    }

    /// <summary><c>serving</c> when the slot's room is registered; else <c>starting</c> while a previous launch is within the grace window without having failed; else <c>vacant</c> (the loss-recovery path).</summary>
    public static string StateOf(WorldSlot slot, IReadOnlyDictionary<string, RoomEntry> live, DateTime now, TimeSpan launchGrace)
    {
        if (slot.RoomName is { } room && live.ContainsKey(room)) return "serving";
        // A slot with a recorded error is never "starting", even inside the grace window, so it
        // shows as vacant at once.
        return slot.LastError is null && InLaunchGrace(slot, now, launchGrace) ? "starting" : "vacant";
    }

    private static bool InLaunchGrace(WorldSlot slot, DateTime now, TimeSpan launchGrace)
        => slot.LaunchStartedAt is { } launched && now - launched < launchGrace;

    /// <summary>The chunk assignment each serving server should hold: its own chunks plus every neighbour chunk outside that set with the server that owns it — vacant when nothing serves it.</summary>
    public static IReadOnlyList<ChunkAssignment> AssignmentsOf(WorldMap map, IReadOnlyList<WorldSlot> current, IReadOnlyDictionary<string, RoomEntry> live)
    {
        // Maps each chunk to the slot that holds it; if two slots list the same chunk, the later
        // slot in the list wins.
        var ownerOf = new Dictionary<string, WorldSlot>(StringComparer.Ordinal);
        foreach (var slot in current)
            foreach (var chunk in slot.Chunks)
                ownerOf[chunk] = slot;
        var chunkDef = map.Chunks.ToDictionary(c => c.Id, StringComparer.Ordinal);
        var result = new List<ChunkAssignment>();
        foreach (var slot in current)
        {
            // Only serving slots get an assignment, since there is no room to send it to
            // otherwise.
            if (slot.RoomName is not { } room || !live.ContainsKey(room)) continue;
            var own = new HashSet<string>(slot.Chunks, StringComparer.Ordinal);
            // Groups the slot's own chunks by the outside chunk they border, both sorted
            // ordinally, so the same map yields the same assignment each time. For example, if own
            // chunk c1 borders c2 and c3, and own chunk c2 borders c3, the result is c3 mapped to
            // {c1, c2}; c2 is left out because the slot holds it.
            var byChunk = new SortedDictionary<string, SortedSet<string>>(StringComparer.Ordinal);
            foreach (var chunk in slot.Chunks)
            {
                // Chunks missing from the map's chunk definitions add no neighbours.
                if (!chunkDef.TryGetValue(chunk, out var definition)) continue;
                foreach (var neighbour in definition.Neighbours.Where(n => !own.Contains(n)))
                {
                    if (!byChunk.TryGetValue(neighbour, out var mine)) byChunk[neighbour] = mine = new SortedSet<string>(StringComparer.Ordinal);
                    mine.Add(chunk);
                }
            }
            var neighbours = new List<ChunkNeighbour>();
            foreach (var (neighbourChunk, mine) in byChunk)
            {
                // A neighbour chunk that no slot holds is left out of the assignment.
                if (!ownerOf.TryGetValue(neighbourChunk, out var owner)) continue;
                // The neighbour is "serving", with its room's connect and peer data, only while
                // the owning slot's room is live; otherwise it is "vacant" with those fields null.
                var owningRoom = owner.RoomName is { } r && live.TryGetValue(r, out var entry) ? entry : null;
                neighbours.Add(owningRoom is null
                    ? new ChunkNeighbour(neighbourChunk, mine.ToList(), owner.ServerId, "vacant", null, null, null)
                    : new ChunkNeighbour(neighbourChunk, mine.ToList(), owner.ServerId, "serving", owningRoom.RoomName, owningRoom.ConnectJson, owningRoom.PeerJson));
            }
            result.Add(new ChunkAssignment(room, map.Revision, slot.ServerId, slot.Chunks.OrderBy(c => c, StringComparer.Ordinal).ToList(), neighbours));
        }
        return result;
    }

    /// <summary>Parses the map server out of a launched room's name: <c>wm-&lt;server&gt;-&lt;suffix&gt;</c>; null for any other room.</summary>
    public static string? ServerIdOfRoomName(string roomName)
    {
        if (!roomName.StartsWith(RoomNamePrefix, StringComparison.Ordinal)) return null;
        // Takes the prefix, the separating dash and the 16-character token off the length. For
        // example, "wm-north-0123456789abcdef" has length 25, giving 25 - 3 - 16 - 1 = 5; index
        // ^17 is the dash, and the result is "north".
        var serverLength = roomName.Length - RoomNamePrefix.Length - RoomNameSuffixLength - 1;
        return serverLength >= 1 && roomName[^(RoomNameSuffixLength + 1)] == '-'
            ? roomName.Substring(RoomNamePrefix.Length, serverLength)
            : null;
    }

    /// <summary>A fresh room name carrying the server id. The per-call token keeps concurrent launches of the same server from colliding on one name; when both register, the adopt pass closes the duplicate's room.</summary>
    public static string NewRoomName(string serverId)
    {
        // Fills 8 random bytes, which become 16 lowercase hex characters, the suffix length that
        // ServerIdOfRoomName expects.
        Span<byte> bytes = stackalloc byte[RoomNameSuffixLength / 2];
        RandomNumberGenerator.Fill(bytes);
        return RoomNamePrefix + serverId + "-" + Convert.ToHexString(bytes).ToLowerInvariant();
    }

    /// <summary>The launched server's attributes: its own identity, chunk set and the map revision it was told.</summary>
    public static JsonElement LaunchAttributesOf(WorldMap map, WorldSlot slot)
    {
        // Chunks are sorted and joined with commas, so the same chunk set always gives the same
        // attribute value.
        var chunks = string.Join(',', slot.Chunks.OrderBy(c => c, StringComparer.Ordinal));
        var attributes = new JsonObject { [ServerAttribute] = slot.ServerId, [ChunksAttribute] = chunks, [RevisionAttribute] = map.Revision.ToString(CultureInfo.InvariantCulture) };
        // The JsonObject is turned into a JsonElement by parsing its text; Clone keeps the element
        // valid after the document is disposed.
        using var document = JsonDocument.Parse(attributes.ToJsonString());
        return document.RootElement.Clone();
    }

    private async Task<List<WorldSlot>> SyncSlotsAsync(WorldMap map, RoomScope scope, CancellationToken ct)
    {
        // Existing slots are keyed by server id, and the map's servers by id, for comparing the
        // two.
        var existing = (await _slots.ListAsync(map.ProjectId, map.Env, map.ExecutorSlug, ct)).ToDictionary(s => s.ServerId, StringComparer.Ordinal);
        var wanted = map.Servers.ToDictionary(s => s.Id, StringComparer.Ordinal);
        foreach (var gone in existing.Values.Where(s => !wanted.ContainsKey(s.ServerId)))
        {
            // A removed server's room is closed only when its slot was actually deleted; if the
            // delete loses a version race, this step is left to a later pass.
            if (await _slots.TryDeleteAsync(gone.Id, gone.Version, ct) && gone.RoomName is { } room)
                await CloseRoomAsync(scope, room, ct);
        }
        foreach (var server in map.Servers)
        {
            var shape = WorldMapManifest.ShapeOf(server);
            if (!existing.TryGetValue(server.Id, out var slot))
            {
                // A missing slot is inserted with no room and no launch time, so it shows as
                // vacant; the result of the insert is not checked, because the list is read again
                // at the end.
                await _slots.TryInsertAsync(new WorldSlot
                {
                    Id = WorldSlot.IdOf(map.ProjectId, map.Env, map.ExecutorSlug, server.Id),
                    ProjectId = map.ProjectId, Env = map.Env, ExecutorSlug = map.ExecutorSlug,
                    ServerId = server.Id, Shape = shape, Chunks = server.Chunks.ToList(), Pop = server.Pop,
                    Revision = map.Revision,
                }, ct);
                continue;
            }
            // A change of shape resets the slot to vacant and clears its error. The old room is
            // closed only after the reset is stored, so a lost race never closes a room that is
            // still recorded.
            if (slot.Shape != shape)
            {
                var replaced = slot.RoomName;
                var version = slot.Version;
                slot.Shape = shape;
                slot.Chunks = server.Chunks.ToList();
                slot.Pop = server.Pop;
                slot.Revision = map.Revision;
                slot.RoomName = null;
                slot.LaunchStartedAt = null;
                slot.LastError = null;
                if (await _slots.TryReplaceAsync(slot, version, ct) && replaced is not null)
                    await CloseRoomAsync(scope, replaced, ct);
            }
            else if (slot.Revision != map.Revision)
            {
                var version = slot.Version;
                slot.Revision = map.Revision;
                await _slots.TryReplaceAsync(slot, version, ct);
            }
        }
        // The slots are read again, so inserts and replaces made by this pass or by others are
        // seen as stored. Slots whose servers have left the map are filtered out in case their
        // delete failed.
        return (await _slots.ListAsync(map.ProjectId, map.Env, map.ExecutorSlug, ct)).Where(s => wanted.ContainsKey(s.ServerId)).ToList();
    }

    private async Task<Dictionary<string, RoomEntry>> LiveRoomsAsync(RoomScope scope, CancellationToken ct)
    {
        var rooms = await _rooms.ListAsync(scope, ct);
        // Rooms that are closing do not count as live; if one name appears more than once, the
        // first entry is kept.
        return rooms.Where(r => !r.Closing).GroupBy(r => r.RoomName, StringComparer.Ordinal).ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);
    }

    /// <summary>Adopts a freshly launched server's room, enforcing one server per id: among live rooms naming the same server, the earliest registered is adopted and the rest closed, so concurrent duplicate launches are reaped here; rooms naming a server that no longer exists are closed too.</summary>
    private async Task<List<WorldSlot>> AdoptAndCloseAsync(RoomScope scope, List<WorldSlot> current, Dictionary<string, RoomEntry> live, CancellationToken ct)
    {
        var byServer = current.ToDictionary(s => s.ServerId, StringComparer.Ordinal);
        // Only rooms whose names parse as launched world rooms are grouped; other rooms in the
        // scope are left alone.
        var groups = live.Values.Select(r => (Room: r, Server: ServerIdOfRoomName(r.RoomName))).Where(x => x.Server is not null).GroupBy(x => x.Server!, StringComparer.Ordinal);
        foreach (var group in groups)
        {
            // Rooms with no registration time sort last, so any registered room is adopted before
            // them.
            var candidates = group.Select(x => x.Room).OrderBy(r => r.RegisteredAt ?? DateTimeOffset.MaxValue).ToList();
            if (!byServer.TryGetValue(group.Key, out var slot))
            {
                foreach (var orphan in candidates)
                {
                    await CloseRoomAsync(scope, orphan.RoomName, ct);
                    live.Remove(orphan.RoomName);
                }
                continue;
            }
            // The room the slot already records is kept if it is still live; otherwise the
            // earliest registered room is adopted, and its launch marker and error are cleared.
            var keep = candidates.FirstOrDefault(r => r.RoomName == slot.RoomName);
            if (keep is null)
            {
                keep = candidates[0];
                var version = slot.Version;
                slot.RoomName = keep.RoomName;
                slot.LastError = null;
                slot.LaunchStartedAt = null;
                // If the adoption write loses its race, this server's duplicates are left open
                // until a later pass.
                if (!await _slots.TryReplaceAsync(slot, version, ct)) continue;
                _logger.LogInformation("World map server adopted its room: project={ProjectId} env={Env} game_server={Slug} server={ServerId} room={RoomName}",
                    scope.ProjectId, scope.Env, scope.FunctionSlug, slot.ServerId, keep.RoomName);
            }
            else if (slot.LaunchStartedAt is not null)
            {
                var version = slot.Version;
                slot.LaunchStartedAt = null;
                slot.LastError = null;
                await _slots.TryReplaceAsync(slot, version, ct);
            }
            foreach (var orphan in candidates.Where(r => r.RoomName != keep.RoomName))
            {
                await CloseRoomAsync(scope, orphan.RoomName, ct);
                // Closed rooms are removed from the shared live set, so the push and launch steps
                // see them as gone.
                live.Remove(orphan.RoomName);
            }
        }
        return current;
    }

    private async Task PushAsync(WorldMap map, RoomScope scope, IReadOnlyList<WorldSlot> current, IReadOnlyDictionary<string, RoomEntry> live, CancellationToken ct)
    {
        if (_channel is null) return;
        foreach (var assignment in AssignmentsOf(map, current, live))
        {
            // The lookup cannot miss, because AssignmentsOf builds assignments only for rooms in
            // live.
            var room = live[assignment.RoomName];
            // The message goes to the room's instance id, or to its machine id if there is none; a
            // room with neither gets nothing.
            if ((room.InstanceId ?? room.MachineId) is { } instance)
                await _channel.SendIfChangedAsync(scope, instance, assignment, ct);
        }
    }

    private async Task LaunchVacantAsync(WorldMap map, RoomScope scope, IReadOnlyList<WorldSlot> current, IReadOnlyDictionary<string, RoomEntry> live, DateTime now, CancellationToken ct)
    {
        foreach (var slot in current)
        {
            // A vacant slot still inside its grace window has a recorded error, so a failed launch
            // waits out the grace before it is tried again.
            if (StateOf(slot, live, now, _launchGrace) != "vacant" || InLaunchGrace(slot, now, _launchGrace)) continue;
            var version = slot.Version;
            slot.RoomName = null;
            slot.LaunchStartedAt = now;
            // Claims the slot by storing the launch time first; if another writer changed the
            // slot, this pass does not launch it.
            if (!await _slots.TryReplaceAsync(slot, version, ct)) continue;
            try
            {
                // The name factory makes a new name on each call. Errors other than
                // DomainException escape to ReconcileAllAsync, and the slot then stays "starting"
                // until the grace runs out.
                var placement = await _launcher.PlaceAsync(scope, slot.Pop, () => NewRoomName(slot.ServerId), LaunchAttributesOf(map, slot), LaunchOrigin.Server, ct);
                slot.RoomName = placement.RoomName;
                slot.LastError = null;
                _logger.LogInformation("World map server launched: project={ProjectId} env={Env} game_server={Slug} server={ServerId} chunks={Chunks} room={RoomName} instance={InstanceId}",
                    scope.ProjectId, scope.Env, scope.FunctionSlug, slot.ServerId, string.Join(',', slot.Chunks), placement.RoomName, placement.InstanceId);
            }
            catch (DomainException ex)
            {
                // The error is stored as the code plus the detail, or the title when there is no
                // detail; from then on StateOf reports the slot as vacant.
                slot.LastError = ex.Code + ": " + (ex.Detail ?? ex.Title);
                _logger.LogWarning("World map server could not be launched: project={ProjectId} env={Env} game_server={Slug} server={ServerId} error={Error}; retry after {Grace}.",
                    scope.ProjectId, scope.Env, scope.FunctionSlug, slot.ServerId, slot.LastError, _launchGrace);
            }
            // Writes the launch outcome, either the new room name or the error, back to the slot.
            await _slots.TryReplaceAsync(slot, slot.Version, ct);
        }
    }

    private async Task CloseRoomAsync(RoomScope scope, string roomName, CancellationToken ct)
    {
        var verdict = await _closer.CloseAsync(scope, roomName, ct);
        // A null verdict from the closer produces no log entry.
        if (verdict is null) return;
        _logger.LogInformation("World map room closed: project={ProjectId} env={Env} game_server={Slug} room={RoomName} ack={Ack}",
            scope.ProjectId, scope.Env, scope.FunctionSlug, roomName, RoomServerAckWire.ToWire(verdict.Value));
    }
}
