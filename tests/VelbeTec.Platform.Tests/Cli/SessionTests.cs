/*
 * Covers the CLI session lifecycle against the StandIn fixture, reading and editing the
 * config.json the CLI keeps in its config dir. Exit codes tell outcomes apart: status exits 1 when
 * logged out, and a login with a refused key exits 2.
 */
using System.Text.Json.Nodes;

namespace VelbeTec.Platform.Tests.Cli;

/// <summary>C2: login, status, logout against the stand-in; a wrong key; refresh on 401.</summary>
[Collection(StandInCollection.Name)]
public class SessionTests(StandIn api)
{
    [Fact]
    public async Task Login_status_logout()
    {
        var dir = await api.LoginAsync();
        var status = await StandIn.JsonAsync(dir, "status");
        Assert.Equal(0, status.Exit);
        // A fixture login reports the dev environment.
        Assert.Equal("dev", status.Json!.Value.GetProperty("env").GetString());

        var logout = await StandIn.JsonAsync(dir, "logout");
        Assert.Equal(0, logout.Exit);
        Assert.True(logout.Json!.Value.GetProperty("logged_out").GetBoolean());
        // Once logged out, status exits 1, as with no session at all.
        Assert.Equal(1, (await StandIn.JsonAsync(dir, "status")).Exit);
    }

    [Fact]
    public async Task A_wrong_key_is_refused_with_exit_2()
    {
        var dir = CliRun.TempDir();
        var login = await StandIn.JsonAsync(dir, "login", "--platform", api.Url, "sk_not_a_key");
        Assert.Equal(2, login.Exit);
        Assert.Contains("invalid_key", login.Err);
        // A refused login stores no session, so status still reports logged out.
        Assert.Equal(1, (await StandIn.JsonAsync(dir, "status")).Exit);
    }

    /// <summary>A rejected access token (401, as when it expires) is renewed with the refresh token and the call replayed.</summary>
    [Fact]
    public async Task A_401_refreshes_the_session_and_replays_the_call()
    {
        var dir = await api.LoginAsync();
        var file = Path.Combine(dir, "config.json");
        var config = JsonNode.Parse(File.ReadAllText(file))!;
        // Only the access token is replaced, with one the fixture does not recognise; the refresh
        // token stays valid so the CLI can renew.
        config["accessToken"] = "vat_stale";
        File.WriteAllText(file, config.ToJsonString());

        var create = await StandIn.JsonAsync(dir, "keys", "create", "--name", "after-refresh");
        Assert.True(create.Exit == 0, create.Err);
        // The file now holds a different access token, so the renewed session was written back,
        // not only used for the replayed call.
        Assert.NotEqual("vat_stale", JsonNode.Parse(File.ReadAllText(file))!["accessToken"]!.GetValue<string>());
    }
}
