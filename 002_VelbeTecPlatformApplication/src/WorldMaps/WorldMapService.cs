/*
 * Resolves a game-server function by project, env and id, then reads, publishes or removes the
 * world map keyed by that function's slug. It also builds a DTO that merges the stored map with
 * held world slots and live registry rooms. Publishing runs a bounded loop: read the current map,
 * return it unchanged when its content hash matches the normalized request, otherwise insert the
 * next revision and re-read if the insert loses. Deletion captures held slots before removing map
 * and slot rows, then closes each slot's room through the closer. GetAsync, PutAsync and
 * DeleteAsync all resolve the function through FindFunctionAsync first.
 */
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Matchmaking;
using VelbeTec.Platform.Domain.Common;
using VelbeTec.Platform.Domain.Functions;
using VelbeTec.Platform.Domain.WorldMaps;

namespace VelbeTec.Platform.Application.WorldMaps;

/// <summary>
/// World-map use cases: publish (every pushed map becomes the env's live one), list, describe
/// with live slot status, and delete.
/// </summary>
public sealed class WorldMapService : IWorldMapService
{
    /// <summary>Optimistic-concurrency retry budget around the insert-new-row-then-flip write.</summary>
    public const int MaxInsertAttempts = 3;

    private readonly IWorldMapStore _maps;
    private readonly IWorldSlotStore _slots;
    private readonly IRoomRegistry _rooms;
    private readonly ICloudFunctionStore _functions;
    private readonly WorldRoomCloser _closer;
    /// <summary>
    /// Grace handed to WorldMapReconciler.StateOf when ToDtoAsync decides a held slot's state.
    /// </summary>
    private readonly TimeSpan _launchGrace;
    private readonly Func<DateTime> _now;

    public WorldMapService(
        IWorldMapStore maps,
        IWorldSlotStore slots,
        IRoomRegistry rooms,
        ICloudFunctionStore functions,
        TimeSpan launchGrace,
        Func<DateTime>? now = null,
        WorldRoomCloser? closer = null)
    {
        _maps = maps;
        _slots = slots;
        _rooms = rooms;
        _functions = functions;
        _launchGrace = launchGrace;
        // Injectable clock, defaulting to UTC; it stamps new revisions and is the reference time
        // for slot state.
        _now = now ?? (() => DateTime.UtcNow);
        // The default closer wraps the same registry with no operator or process-stop gateway, so
        // a close only marks the room closing and yields NoResponse without escalating.
        _closer = closer ?? new WorldRoomCloser(rooms);
    }

    public async Task<IReadOnlyList<WorldMapDto>> ListAsync(string projectId, string env, CancellationToken ct)
    {
        var maps = await _maps.ListCurrentForEnvAsync(projectId, env, ct);
        var dtos = new List<WorldMapDto>();
        foreach (var map in maps)
        {
            // Each DTO awaits its own room and slot queries in turn, so N maps cost 2N store
            // reads.
            dtos.Add(await ToDtoAsync(map, ct));
        }
        return dtos;
    }

    public async Task<WorldMapDto?> GetAsync(string projectId, string env, string functionId, CancellationToken ct)
    {
        var function = await FindFunctionAsync(projectId, env, functionId, ct);
        // A function without a slug has no key under which a map could be stored.
        if (string.IsNullOrWhiteSpace(function.Slug))
        {
            return null; // no slug, no worlds
        }
        var map = await _maps.GetCurrentAsync(projectId, env, function.Slug, ct);
        return map is null ? null : await ToDtoAsync(map, ct);
    }

    public async Task<WorldMapPutOutcome> PutAsync(
        string projectId, string env, string functionId,
        WorldMapPutRequest request, OperatorRef uploadedBy, CancellationToken ct)
    {
        var function = await FindFunctionAsync(projectId, env, functionId, ct);
        // An existing function of the wrong kind, disabled or deleted, or lacking a slug, fails as
        // Validation rather than NotFound.
        if (function.Kind != "game_server" || function.Status is "disabled" or "deleted" || string.IsNullOrWhiteSpace(function.Slug))
        {
            throw DomainException.Validation(new Dictionary<string, string[]>
            {
                ["function_id"] = [$"'{functionId}' is not a live game_server of this project in env '{env}'; a world map belongs to a game server."],
            });
        }

        // Normalization yields the canonical chunks, servers and content hash that the no-op check
        // and the new row both use.
        var canonical = WorldMapManifest.Normalize(request);
        var slug = function.Slug!;

        // Insert-new-row-then-flip: every write is a fresh revision, the unique index picks the
        // winner, the loser retries against the settled state (replay-exact when it was the same
        // content). Content-hash no-op: a map identical to the current one is the same map.
        for (var attempt = 0; attempt < MaxInsertAttempts; attempt++)
        {
            // Re-read on every attempt so a retry builds on the winner's revision, and returns
            // Created=false if the winner stored identical content.
            var current = await _maps.GetCurrentAsync(projectId, env, slug, ct);
            if (current is not null && current.ContentHash == canonical.ContentHash)
            {
                return new WorldMapPutOutcome(await ToDtoAsync(current, ct), Created: false);
            }

            var now = _now();
            var candidate = new WorldMap
            {
                Id = Ids.New("wmap", 26),
                ProjectId = projectId,
                Env = env,
                FunctionId = function.Id,
                ExecutorSlug = slug,
                Revision = (current?.Revision ?? 0) + 1,
                ContentHash = canonical.ContentHash,
                Chunks = [.. canonical.Chunks],
                Servers = [.. canonical.Servers],
                UploadedBy = uploadedBy?.Email ?? uploadedBy?.Name,
                CreatedAt = now,
                UpdatedAt = now,
            };
            // False means another write won; the loop re-reads, and after three losses the
            // Conflict below is thrown.
            if (await _maps.TryInsertAsync(candidate, ct))
            {
                return new WorldMapPutOutcome(await ToDtoAsync(candidate, ct), Created: true);
            }
        }
        throw DomainException.Conflict(
            "conflict",
            $"The world map of game server '{slug}' in env '{env}' was replaced by another upload at the same moment; upload again.");
    }

    public async Task<bool> DeleteAsync(string projectId, string env, string functionId, CancellationToken ct)
    {
        var function = await FindFunctionAsync(projectId, env, functionId, ct);
        if (string.IsNullOrWhiteSpace(function.Slug))
        {
            return false;
        }
        var slug = function.Slug!;
        // Nothing published means nothing to release, so slots and rooms are left untouched and
        // the result is false.
        if (await _maps.GetCurrentAsync(projectId, env, slug, ct) is null)
        {
            return false;
        }
        var scope = new RoomScope(projectId, env, slug);
        var held = await _slots.ListAsync(projectId, env, slug, ct); // capture before the rows go
        await _maps.DeleteAsync(projectId, env, slug, ct);
        await _slots.DeleteForExecutorAsync(projectId, env, slug, ct);
        // No mapped world, no held server: release every room we minted.
        foreach (var roomName in held.Select(s => s.RoomName).OfType<string>())
        {
            // The closer returns null for rooms already gone or already closing; that answer is
            // not used here.
            await _closer.CloseAsync(scope, roomName, ct);
        }
        return true;
    }

    private async Task<CloudFunction> FindFunctionAsync(string projectId, string env, string functionId, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(functionId))
        {
            throw DomainException.NotFound("Function");
        }
        // The id is trimmed before lookup; a function from another env is reported the same way as
        // a missing one.
        var function = await _functions.FindAsync(projectId, functionId.Trim(), ct);
        if (function is null || function.Env != env)
        {
            throw DomainException.NotFound("Function");
        }
        return function;
    }

    private async Task<WorldMapDto> ToDtoAsync(WorldMap map, CancellationToken ct)
    {
        var scope = new RoomScope(map.ProjectId, map.Env, map.ExecutorSlug);
        // Closing rooms are dropped, and rooms sharing a name collapse to the first one listed.
        var live = (await _rooms.ListAsync(scope, ct))
            .Where(r => !r.Closing)
            .GroupBy(r => r.RoomName, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);
        // Keyed by server id, so each server group maps to at most one held slot.
        var held = (await _slots.ListAsync(map.ProjectId, map.Env, map.ExecutorSlug, ct))
            .ToDictionary(s => s.ServerId, StringComparer.Ordinal);
        var at = _now();

        var servers = map.Servers.Select(group =>
        {
            // A group with no slot, or whose slot shape no longer matches the group's current
            // shape, is shown vacant with no room or error.
            if (!held.TryGetValue(group.Id, out var slot) || slot.Shape != WorldMapManifest.ShapeOf(group))
            {
                return new WorldServerDto(group.Id, group.Chunks, group.Pop, "vacant", null, null);
            }
            var state = WorldMapReconciler.StateOf(slot, live, at, _launchGrace);
            return new WorldServerDto(
                group.Id, group.Chunks, group.Pop,
                state,
                state == "vacant" ? null : slot.RoomName,
                slot.LastError);
        }).ToList();

        return new WorldMapDto(
            map.FunctionId,
            map.ExecutorSlug,
            map.Env,
            map.Revision,
            map.ContentHash,
            map.CreatedAt,
            map.UploadedBy,
            map.Chunks.Select(c => new WorldChunkDto(c.Id, c.Neighbours)).ToList(),
            servers);
    }
}
