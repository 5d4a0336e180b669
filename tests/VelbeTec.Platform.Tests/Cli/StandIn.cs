using Microsoft.AspNetCore.Builder;
using VelbeTec.Platform.Stubs.PlatformApi;

namespace VelbeTec.Platform.Tests.Cli;

/// <summary>The platform API stand-in, started in-process on a free loopback port for the CLI tests.</summary>
public sealed class StandIn : IAsyncLifetime
{
    public const string DevKey = "sk_test_dev_key";

    private WebApplication? _app;

    public string Url { get; private set; } = string.Empty;

    public async Task InitializeAsync()
    {
        _app = PlatformApiStandIn.Build([
            "--urls", "http://127.0.0.1:0", "--StandIn:ApiKey=" + DevKey,
            "--StandIn:Pools=arena@fra-1:2", "--Logging:LogLevel:Default=Warning"]);
        await _app.StartAsync();
        Url = _app.Urls.First();
    }

    public async Task DisposeAsync()
    {
        if (_app is not null) await _app.DisposeAsync();
    }

    /// <summary>A new config dir logged in to the stand-in with <paramref name="key"/>.</summary>
    public async Task<string> LoginAsync(string key = DevKey)
    {
        var dir = CliRun.TempDir();
        var login = await CliRun.RunAsync(dir, null, "login", "--platform", Url, key);
        Assert.True(login.Exit == 0, login.Err);
        return dir;
    }

    /// <summary>Runs a command with --json in a session.</summary>
    public static Task<CliRun.Result> JsonAsync(string dir, params string[] args) => CliRun.RunAsync(dir, null, [.. args, "--json"]);
}

[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class StandInCollection : ICollectionFixture<StandIn>
{
    public const string Name = "cli against the stand-in";
}
