/*
 * Tests the rooms config and world-map commands for a game_server function declared fresh per test
 * on the StandIn fixture. GameServerAsync returns the logged-in config dir plus a random slug, and
 * File writes map JSON into its own temp dir for world-map push to read. The tests cover versioned
 * room config, map pushes that store a new revision only when normalised content changes,
 * field-level validation errors, and option checks the CLI makes before calling the API.
 */
using System.Text.Json;

namespace VelbeTec.Platform.Tests.Cli;

/// <summary>C19 room configuration and C20 world maps against the stand-in.</summary>
[Collection(StandInCollection.Name)]
public class RoomsAndWorldMapTests(StandIn api)
{
    /// <summary>
    /// Three chunks in a chain a-b-c with every neighbour listed on both sides, and two servers
    /// splitting the chunks with no overlap; the validation cases below each break one of these
    /// properties.
    /// </summary>
    private const string Map = """{"chunks":[{"id":"a","neighbours":["b"]},{"id":"b","neighbours":["a","c"]},{"id":"c","neighbours":["b"]}],"servers":[{"id":"s1","chunks":["a","b"],"pop":"fra-1"},{"id":"s2","chunks":["c"]}]}""";

    private async Task<(string Dir, string Slug)> GameServerAsync()
    {
        var dir = await api.LoginAsync();
        var slug = "gs-" + Guid.NewGuid().ToString("N")[..8];
        Assert.Equal(0, (await StandIn.JsonAsync(dir, "fn", "declare", slug, "--kind", "game_server")).Exit);
        return (dir, slug);
    }

    /// <summary>
    /// The method is named File, which hides the System.IO type inside this class, so the body must
    /// name System.IO.File in full.
    /// </summary>
    private static string File(string json)
    {
        var path = Path.Combine(CliRun.TempDir(), "map.json");
        System.IO.File.WriteAllText(path, json);
        return path;
    }

    [Fact]
    public async Task Room_config_get_set_delete()
    {
        var (dir, slug) = await GameServerAsync();
        string[] get = ["rooms", "config", "get", slug];
        // Before any set, get returns JSON with no capacity property at all.
        Assert.False((await StandIn.JsonAsync(dir, get)).Json!.Value.TryGetProperty("capacity", out _));

        string[] set = ["rooms", "config", "set", slug, "--capacity", "8", "--reservation-ttl", "30", "--lifetime", "3600", "--max-rooms", "10"];
        // Each set bumps the version: the first gives 1, the same set with --idle-timeout added
        // gives 2.
        Assert.Equal(1, (await StandIn.JsonAsync(dir, set)).Json!.Value.GetProperty("version").GetInt32());
        Assert.Equal(2, (await StandIn.JsonAsync(dir, [.. set, "--idle-timeout", "60"])).Json!.Value.GetProperty("version").GetInt32());
        var config = (await StandIn.JsonAsync(dir, get)).Json!.Value;
        // The get reflects the second set, keeping capacity 8 and the added idle timeout of 60 at
        // version 2.
        Assert.Equal((8, 60, 2, "operator@studio.example"), (config.GetProperty("capacity").GetInt32(),
            config.GetProperty("roomIdleTimeoutSeconds").GetInt32(), config.GetProperty("version").GetInt32(), config.GetProperty("updatedBy").GetString()));

        Assert.Equal(0, (await StandIn.JsonAsync(dir, "rooms", "config", "delete", slug, "--yes")).Exit);
        // After delete, the human-readable get reports that nothing is configured.
        Assert.Contains("No room configuration set", (await CliRun.RunAsync(dir, null, get)).Out);
    }

    [Fact]
    public async Task World_map_push_show_list_delete()
    {
        var (dir, slug) = await GameServerAsync();
        Assert.Contains("No world map uploaded", (await CliRun.RunAsync(dir, null, "world-map", "show", slug)).Out);

        // Returns whether the push stored a new map and the revision it reports, failing with
        // stderr if the push exits non-zero.
        async Task<(bool Created, int Revision)> Push(string json)
        {
            var run = await StandIn.JsonAsync(dir, "world-map", "push", slug, File(json));
            Assert.True(run.Exit == 0, run.Err);
            return (run.Json!.Value.GetProperty("created").GetBoolean(), run.Json!.Value.GetProperty("map").GetProperty("revision").GetInt32());
        }
        Assert.Equal((true, 1), await Push(Map));
        // The same map written in another order normalises to the same content: the revision stays.
        var reordered = """{"servers":[{"id":"s2","chunks":["c"]},{"id":"s1","chunks":["b","a"],"pop":"fra-1"}],"chunks":[{"id":"c","neighbours":["b"]},{"id":"b","neighbours":["c","a"]},{"id":"a","neighbours":["b"]}]}""";
        Assert.Equal((false, 1), await Push(reordered));
        // A different map, one chunk and no servers, is new content, so it is created at revision
        // 2.
        Assert.Equal((true, 2), await Push("""{"chunks":[{"id":"a"}]}"""));

        var shown = (await StandIn.JsonAsync(dir, "world-map", "show", slug)).Json!.Value;
        // Though the pushed map listed no servers, the shown map has a server whose id is a, so
        // normalisation fills one in.
        Assert.Equal((2, "a"), (shown.GetProperty("revision").GetInt32(), shown.GetProperty("servers")[0].GetProperty("id").GetString()));
        // The list output is a data array whose rows carry executor_slug, unlike the camelCase
        // fields of show.
        var list = (await StandIn.JsonAsync(dir, "world-map", "list")).Json!.Value.GetProperty("data");
        Assert.Contains(list.EnumerateArray(), m => m.GetProperty("executor_slug").GetString() == slug);
        Assert.Contains(slug, (await CliRun.RunAsync(dir, null, "world-map", "list")).Out);

        // Delete reports existed true, and a following show carries no revision.
        Assert.True((await StandIn.JsonAsync(dir, "world-map", "delete", slug)).Json!.Value.GetProperty("existed").GetBoolean());
        Assert.False((await StandIn.JsonAsync(dir, "world-map", "show", slug)).Json!.Value.TryGetProperty("revision", out _));
    }

    /// <summary>
    /// Each case pairs a map with the expected start of its error summary: a neighbour listed on
    /// one side only, and chunk a given to two servers, reported at servers[1].
    /// </summary>
    [Theory]
    [InlineData("""{"chunks":[{"id":"a","neighbours":["b"]},{"id":"b"}]}""", "chunks: chunk 'a' borders 'b', but 'b' does not list 'a'")]
    [InlineData("""{"chunks":[{"id":"a"},{"id":"b"}],"servers":[{"id":"s1","chunks":["a"]},{"id":"s2","chunks":["a","b"]}]}""",
        "servers[1].chunks: chunk 'a' is given to both server 's1' and server 's2'")]
    public async Task A_map_that_Normalize_refuses_comes_back_with_its_field_errors(string json, string shown)
    {
        var (dir, slug) = await GameServerAsync();
        var run = await StandIn.JsonAsync(dir, "world-map", "push", slug, File(json));
        // With --json the error JSON is on stderr; the summary is compared by ordinal prefix.
        Assert.Equal(("validation_failed", true), (run.Code,
            JsonDocument.Parse(run.Err).RootElement.GetProperty("error").GetProperty("summary").GetString()!.StartsWith(shown, StringComparison.Ordinal)));
        // Without --json stderr starts with "error: " and the field path, the summary's first
        // word, such as "chunks:" or "servers[1].chunks:".
        Assert.StartsWith("error: " + shown.Split(' ')[0], (await CliRun.RunAsync(dir, null, "world-map", "push", slug, File(json))).Err);
    }

    /// <summary>
    /// The set case omits --lifetime, which the successful set above passes; the push case reads a
    /// file holding [1, 2], a JSON array where a map object is expected.
    /// </summary>
    [Theory]
    [InlineData("usage_error", "rooms", "config", "set", "x", "--capacity", "8", "--reservation-ttl", "30", "--max-rooms", "10")]
    [InlineData("invalid_map_file", "world-map", "push", "x", "{file}")]
    public async Task Command_checks_refuse_before_any_call(string code, params string[] args)
    {
        // No function 'x': a call would fail function_not_found; the command's own check answers first.
        var file = File("[1, 2]");
        // Only the push case contains {file}; for the rooms case the arguments pass through
        // unchanged and the written file goes unused.
        var run = await StandIn.JsonAsync(await api.LoginAsync(), [.. args.Select(a => a.Replace("{file}", file))]);
        Assert.Equal((1, code), (run.Exit, run.Code));
    }
}
