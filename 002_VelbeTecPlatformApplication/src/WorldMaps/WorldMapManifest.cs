/*
 * Validates a declared world map (chunks with neighbour lists, plus an optional partition of
 * chunks across servers) and turns it into one ordinal-sorted form with a content hash. Normalize
 * records every structural problem in a per-field error dictionary and throws a single validation
 * exception at the end, so a caller sees all problems at once. Only a map with no errors is sorted
 * and passed to HashOf. ShapeOf hashes one server group's pop and chunk set without its id, using
 * the same Sha256 helper.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using VelbeTec.Platform.Domain.WorldMaps;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.WorldMaps;

/// <summary>
/// A declared world map after normalisation: chunks sorted by id, each chunk's borders sorted,
/// each server's chunks sorted — so the derived routing table is byte-stable for a given set.
/// </summary>
public sealed record CanonicalWorldMap(
    IReadOnlyList<WorldChunk> Chunks,
    IReadOnlyList<WorldServerGroup> Servers,
    string ContentHash);

/// <summary>
/// Turns a declared world map into its one normalised form and into the shape of its routing
/// table. Validation is structural only.
/// </summary>
public static class WorldMapManifest
{
    /// <summary>At most this many chunks.</summary>
    public const int MaxChunks = 256;

    /// <summary>
    /// IdPattern allows one leading character plus up to 47 more, giving this length. The constant
    /// itself appears only in error messages.
    /// </summary>
    public const int MaxIdLength = 48;
    /// <summary>
    /// Checked against the pop after trimming.
    /// </summary>
    public const int MaxPopLength = 32;

    /// <summary>Validates and normalises a declared world map; the content hash covers the chunks and the partition.</summary>
    public static CanonicalWorldMap Normalize(WorldMapPutRequest? request)
    {
        // Keys are field paths such as "chunks[2].id". Fail appends to the list, so one field can
        // collect several messages.
        var errors = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        void Fail(string field, string message)
        {
            if (!errors.TryGetValue(field, out var list))
                errors[field] = list = [];
            list.Add(message);
        }

        // A null request or a null chunk list counts as empty and so gets the "at least one chunk"
        // error.
        var chunkInputs = request?.Chunks ?? [];
        if (chunkInputs.Count == 0)
            Fail("chunks", "a world map declares at least one chunk.");
        if (chunkInputs.Count > MaxChunks)
            Fail("chunks", $"a world map declares at most {MaxChunks} chunks; this one declares {chunkInputs.Count}.");

        // Validate each chunk's own structure.
        var byId = new Dictionary<string, SortedSet<string>>(StringComparer.Ordinal);
        // The first pass registers only ids that are valid and not yet seen. Entries with an
        // invalid id get no neighbour set, so the second pass skips them and no other chunk can
        // name them as a neighbour.
        for (var i = 0; i < chunkInputs.Count; i++)
        {
            var id = chunkInputs[i]?.Id?.Trim();
            if (!IsValidId(id))
                Fail($"chunks[{i}].id", $"a chunk id is 1..{MaxIdLength} characters of letters, digits, '.', '_' or '-', starting with a letter or digit.");
            else if (byId.ContainsKey(id!))
                Fail($"chunks[{i}].id", $"chunk '{id}' is declared more than once.");
            else
                byId[id!] = new SortedSet<string>(StringComparer.Ordinal);
        }

        // The second pass runs only after every id is known, so a chunk may name a neighbour
        // declared later in the list. Names are trimmed, so " b " matches chunk "b".
        for (var i = 0; i < chunkInputs.Count; i++)
        {
            var id = chunkInputs[i]?.Id?.Trim();
            if (id is null || !byId.TryGetValue(id, out var borders)) continue;
            foreach (var n in chunkInputs[i]?.Neighbours ?? [])
            {
                var nid = n?.Trim();
                if (nid is null || !byId.ContainsKey(nid))
                    Fail($"chunks[{i}].neighbours", $"chunk '{id}' names neighbour '{n}', which is not a chunk of this map.");
                else if (nid == id)
                    Fail($"chunks[{i}].neighbours", $"chunk '{id}' names itself as a neighbour.");
                else if (!borders.Add(nid))
                    Fail($"chunks[{i}].neighbours", $"chunk '{id}' names neighbour '{nid}' more than once.");
            }
        }

        // Borders are symmetric: every border is declared on both sides.
        foreach (var (id, borders) in byId)
            foreach (var nid in borders)
                if (byId.TryGetValue(nid, out var backwards) && !backwards.Contains(id))
                    Fail("chunks", $"chunk '{id}' borders '{nid}', but '{nid}' does not list '{id}'; a border is declared on both sides.");

        // The partition: which server serves which chunk.
        var servers = new List<WorldServerGroup>();
        // Omitting servers (null) gives each chunk its own server with the same id and no pop. An
        // empty list is an error instead.
        if (request?.Servers is null)
        {
            // Omitted ⇒ one chunk per server.
            foreach (var id in byId.Keys)
                servers.Add(new WorldServerGroup { Id = id, Chunks = [id] });
        }
        else
        {
            if (request.Servers.Count == 0)
                Fail("servers", "servers, when given, names at least one server.");

            // serverIds catches repeated server ids. owner records the first server to claim each
            // chunk, so a later claim is reported together with the earlier server's id.
            var serverIds = new HashSet<string>(StringComparer.Ordinal);
            var owner = new Dictionary<string, string>(StringComparer.Ordinal);
            for (var i = 0; i < request.Servers.Count; i++)
            {
                var group = request.Servers[i];
                var sid = group?.Id?.Trim();
                if (!IsValidId(sid))
                {
                    Fail($"servers[{i}].id", $"a server id is 1..{MaxIdLength} characters of letters, digits, '.', '_' or '-', starting with a letter or digit.");
                    // A server with an invalid or repeated id is skipped entirely. Its chunks stay
                    // unclaimed and are also reported as given to no server.
                    continue;
                }
                if (!serverIds.Add(sid!))
                {
                    Fail($"servers[{i}].id", $"server '{sid}' is declared more than once.");
                    continue;
                }

                // A blank or whitespace-only pop becomes null, and so does an omitted one.
                var pop = string.IsNullOrWhiteSpace(group!.Pop) ? null : group.Pop!.Trim();
                if (pop is not null && pop.Length > MaxPopLength)
                    Fail($"servers[{i}].pop", $"pop is at most {MaxPopLength} characters.");

                var claimed = new SortedSet<string>(StringComparer.Ordinal);
                // Unknown chunks and chunks already owned are reported and left out of claimed.
                // The server is still added with whatever chunks remain.
                foreach (var c in group.Chunks ?? [])
                {
                    var cid = c?.Trim();
                    if (cid is null || !byId.ContainsKey(cid))
                    {
                        Fail($"servers[{i}].chunks", $"server '{sid}' names chunk '{c}', which is not a chunk of this map.");
                        continue;
                    }
                    if (owner.TryGetValue(cid, out var prev))
                    {
                        Fail($"servers[{i}].chunks", $"chunk '{cid}' is given to both server '{prev}' and server '{sid}'; a chunk is served by exactly one server.");
                        continue;
                    }
                    owner[cid] = sid!;
                    claimed.Add(cid);
                }

                // Only an empty chunk list gets this message. For example, chunks ["zz"] with no
                // chunk "zz" leaves claimed empty, but the list count is 1, so only the
                // unknown-chunk error appears.
                if (claimed.Count == 0 && (group.Chunks ?? []).Count == 0)
                    Fail($"servers[{i}].chunks", $"server '{sid}' serves at least one chunk.");
                // claimed is an ordinal SortedSet, so the list comes out already sorted.
                servers.Add(new WorldServerGroup { Id = sid!, Chunks = claimed.ToList(), Pop = pop });
            }

            // Total: every chunk is served by exactly one server.
            foreach (var id in byId.Keys.Where(c => !owner.ContainsKey(c)))
                Fail("servers", $"chunk '{id}' is given to no server; every chunk is served by exactly one server.");
        }

        // The exception is thrown only after every check has run, with each message list converted
        // to an array.
        if (errors.Count > 0)
            throw DomainException.Validation(errors.ToDictionary(kv => kv.Key, kv => kv.Value.ToArray(), StringComparer.Ordinal));

        // The neighbour sets are already ordinal-sorted. Ordering the chunks by id here removes
        // any dependence on declaration order.
        var chunks = byId
            .OrderBy(kv => kv.Key, StringComparer.Ordinal)
            .Select(kv => new WorldChunk { Id = kv.Key, Neighbours = kv.Value.ToList() })
            .ToList();
        // Server ids are part of the hash, unlike in ShapeOf.
        var serversNormalised = servers.OrderBy(s => s.Id, StringComparer.Ordinal).ToList();
        return new CanonicalWorldMap(chunks, serversNormalised, HashOf(chunks, serversNormalised));
    }

    /// <summary>
    /// A server group's shape: its sorted chunk set and its pop annotation, not its id.
    /// </summary>
    public static string ShapeOf(WorldServerGroup group) =>
        Sha256((group.Pop ?? string.Empty) + "|" + string.Join(',', group.Chunks.OrderBy(c => c, StringComparer.Ordinal)));

    /// <summary>
    /// Callers trim first, so surrounding whitespace never reaches the regex.
    /// </summary>
    private static bool IsValidId(string? id) => id is not null && IdPattern.IsMatch(id);

    private static string HashOf(IReadOnlyList<WorldChunk> chunks, IReadOnlyList<WorldServerGroup> servers)
    {
        // Properties serialise in the order written, and every list is already sorted. Two
        // declarations of the same map in different orders therefore produce the same JSON and the
        // same hash.
        var body = JsonSerializer.Serialize(new
        {
            chunks = chunks.Select(c => new { id = c.Id, neighbours = c.Neighbours }),
            servers = servers.Select(s => new { id = s.Id, chunks = s.Chunks, pop = s.Pop }),
        });
        return Sha256(body);
    }

    /// <summary>
    /// The result is "sha256:" followed by 64 lowercase hex characters.
    /// </summary>
    private static string Sha256(string text) =>
        "sha256:" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

    /// <summary>
    /// The first character is a letter or digit, followed by 0 to 47 letters, digits, '.', '_' or
    /// '-'. The pattern is anchored at both ends.
    /// </summary>
    private static readonly Regex IdPattern = new(@"^[A-Za-z0-9][A-Za-z0-9._-]{0,47}$", RegexOptions.Compiled);
}
