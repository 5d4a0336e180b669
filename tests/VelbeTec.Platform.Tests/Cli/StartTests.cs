/*
 * Runs the CLI with a fresh, empty config dir and no login. Status exits 1 in both human and JSON
 * form, and an unknown option yields usage_error with nothing on stdout.
 */
namespace VelbeTec.Platform.Tests.Cli;

/// <summary>The CLI starts: its command tree answers status without a session and refuses a wrong option.</summary>
[Collection(CliRun.Name)]
public class StartTests
{
    [Fact]
    public async Task Status_without_a_session_says_not_logged_in()
    {
        var dir = CliRun.TempDir();
        var human = await CliRun.RunAsync(dir, null, "status");
        Assert.Equal(1, human.Exit);
        Assert.Contains("Not logged in", human.Out);

        var json = await CliRun.RunAsync(dir, null, "status", "--json");
        Assert.Equal(1, json.Exit);
        Assert.False(json.Json!.Value.GetProperty("logged_in").GetBoolean());
    }

    [Fact]
    public async Task A_wrong_option_is_a_usage_error()
    {
        // No login exists, yet the answer is usage_error, so option parsing fails before any
        // session check.
        var run = await CliRun.RunAsync(CliRun.TempDir(), null, "fn", "list", "--nope", "--json");
        Assert.Equal(1, run.Exit);
        Assert.Equal("usage_error", run.Code);
        Assert.Empty(run.Out);
    }
}
