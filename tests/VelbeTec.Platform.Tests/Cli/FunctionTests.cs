using System.Text.Json;

namespace VelbeTec.Platform.Tests.Cli;

/// <summary>C4, C5, C8 to C14: the function commands against the stand-in.</summary>
[Collection(StandInCollection.Name)]
public class FunctionTests(StandIn api)
{
    /// <summary>
    /// Prefix plus the first 8 hex digits of a new GUID, e.g. "decl-3f9a0c1b".
    /// </summary>
    private static string Slug(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Null when the list has no row with this slug; the nullable cast keeps FirstOrDefault from
    /// yielding a default element.
    /// </summary>
    private static JsonElement? Row(JsonElement list, string slug) => list.EnumerateArray().Cast<JsonElement?>().FirstOrDefault(f => f!.Value.GetProperty("slug").GetString() == slug);

    /// <summary>A function deployed through init and a detached deploy, polled live with `fn deploys get`.</summary>
    private static async Task<string> DeployAsync(string dir, string slug)
    {
        var src = Path.Combine(CliRun.TempDir(), slug);
        Assert.Equal(0, (await CliRun.RunAsync(dir, null, "init", slug, "--kind", "cloud_function", "--dir", src, "--json")).Exit);
        // --detach returns the deployment id without waiting, so the loop below polls it.
        var deploy = await StandIn.JsonAsync(dir, "fn", "deploy", "--slug", slug, "--kind", "cloud_function", "--src", src, "--detach");
        var id = deploy.Json!.Value.GetProperty("deployment_id").GetString()!;
        string? phase = null;
        // At most five reads; the loop stops once the phase reads deployed, and the assertion
        // fails if it never does.
        for (var i = 0; i < 5 && phase != "deployed"; i++)
            phase = (await StandIn.JsonAsync(dir, "fn", "deploys", "get", id)).Json!.Value.GetProperty("phase").GetString();
        Assert.Equal("deployed", phase);
        return id;
    }

    [Fact]
    public async Task Declare_list_logs_and_delete()
    {
        var dir = await api.LoginAsync();
        var (slug, secret) = (Slug("decl"), "KEY_" + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant());
        // The env var value A=b=c holds a second '='. No kind is given; the first log line below
        // shows it as cloud_function.
        var declared = await StandIn.JsonAsync(dir, "fn", "declare", slug, "--runtime", "dotnet10", "--secret", secret, "--env-var", "A=b=c");
        Assert.Equal((0, "pending"), (declared.Exit, declared.Json!.Value.GetProperty("deployStatus").GetString()));
        // Declaring the same slug again is refused with function_exists.
        Assert.Equal("function_exists", (await StandIn.JsonAsync(dir, "fn", "declare", slug, "--runtime", "dotnet10")).Code);

        // The secret's value arrives on stdin as "v".
        Assert.Equal(0, (await CliRun.RunAsync(dir, "v", "secrets", "set", secret, "--json")).Exit);
        var secrets = (await StandIn.JsonAsync(dir, "secrets", "list")).Json!.Value;
        // The declared function must be the only user of its uniquely named secret.
        Assert.Contains(secrets.EnumerateArray(), s => s.GetProperty("name").GetString() == secret
            && s.GetProperty("in_use_by").EnumerateArray().Select(u => u.GetString()).SequenceEqual([slug]));

        var row = Row((await StandIn.JsonAsync(dir, "functions", "list")).Json!.Value, slug)!.Value;
        Assert.Equal(api.Url.TrimEnd('/') + "/fn/" + slug, row.GetProperty("url").GetString());

        var logs = (await StandIn.JsonAsync(dir, "fn", "logs", slug)).Json!.Value;
        Assert.Equal($"declared cloud_function {slug} (dotnet10)", logs[0].GetProperty("Msg").GetString());

        Assert.Equal(0, (await StandIn.JsonAsync(dir, "fn", "delete", "--slug", slug, "--yes")).Exit);
        Assert.Null(Row((await StandIn.JsonAsync(dir, "fn", "list")).Json!.Value, slug));
        // Deleting a slug that is already gone reports function_not_found.
        Assert.Equal("function_not_found", (await StandIn.JsonAsync(dir, "fn", "delete", "--slug", slug, "--yes")).Code);
    }

    /// <summary>
    /// The cases are declare without --runtime, scale with an unknown policy, and scale with --min
    /// 3 above --max 2.
    /// </summary>
    [Theory]
    [InlineData("fn", "declare", "no-runtime")]
    [InlineData("fn", "scale", "x", "--policy", "sometimes", "--desired", "1", "--min", "0", "--max", "2")]
    [InlineData("fn", "scale", "x", "--policy", "manual", "--desired", "1", "--min", "3", "--max", "2")]
    public async Task Command_checks_refuse_before_any_call(params string[] args)
    {
        // No session: a call would fail not_logged_in; the command's own check answers first.
        var run = await StandIn.JsonAsync(CliRun.TempDir(), args);
        Assert.Equal((1, "usage_error"), (run.Exit, run.Code));
    }

    [Fact]
    public async Task Redeploy_rollback_and_deploy_history()
    {
        var dir = await api.LoginAsync();
        var slug = Slug("hist");
        var first = await DeployAsync(dir, slug);
        // Redeploy answers with a new deployId and a live status.
        var redeploy = (await StandIn.JsonAsync(dir, "fn", "redeploy", slug)).Json!.Value;
        Assert.Equal("live", redeploy.GetProperty("deployStatus").GetString());
        // Rollback to the first deployment yields yet another deployment id rather than relinking
        // the first, as the history below shows.
        var back = (await StandIn.JsonAsync(dir, "fn", "rollback", slug, "--to", first, "--yes")).Json!.Value;

        // Only this slug's deployments, newest first: the rollback is live and both earlier ones
        // are archived.
        var history = (await StandIn.JsonAsync(dir, "fn", "deploys", "list")).Json!.Value.EnumerateArray()
            .Where(d => d.GetProperty("functions")[0].GetString() == slug).Select(d => (d.GetProperty("id").GetString(), d.GetProperty("status").GetString()));
        Assert.Equal([(back.GetProperty("deployId").GetString(), "live"), (redeploy.GetProperty("deployId").GetString(), "archived"), (first, "archived")], history);
        Assert.Contains("rolled back to " + first, (await StandIn.JsonAsync(dir, "fn", "deploys", "get", back.GetProperty("deployId").GetString()!)).Json!.Value.GetProperty("message").GetString());

        // An unknown deployment id fails the same way for rollback and for get.
        Assert.Equal("deployment_not_found", (await StandIn.JsonAsync(dir, "fn", "rollback", slug, "--to", "dep_nope", "--yes")).Code);
        Assert.Equal("deployment_not_found", (await StandIn.JsonAsync(dir, "fn", "deploys", "get", "dep_nope")).Code);
    }

    [Fact]
    public async Task Enable_disable_scale_replicas_and_their_logs()
    {
        var dir = await api.LoginAsync();
        var slug = Slug("ops");
        await DeployAsync(dir, slug);
        // These helpers read the function's deploy_status from `fn list` and each replica's status
        // in listed order.
        async Task<string?> Status() => Row((await StandIn.JsonAsync(dir, "fn", "list")).Json!.Value, slug)!.Value.GetProperty("deploy_status").GetString();
        async Task<string[]> Replicas() => [.. (await StandIn.JsonAsync(dir, "fn", "replicas", slug)).Json!.Value.EnumerateArray().Select(r => r.GetProperty("status").GetString()!)];

        // disable reports disabled and the list agrees; enable then brings the status back to
        // deployed.
        Assert.Equal("disabled", (await StandIn.JsonAsync(dir, "fn", "disable", slug, "--yes")).Json!.Value.GetProperty("status").GetString());
        Assert.Equal("disabled", await Status());
        Assert.Equal(0, (await StandIn.JsonAsync(dir, "fn", "enable", slug)).Exit);
        Assert.Equal("deployed", await Status());

        // After the deploy the function has exactly one running replica.
        Assert.Equal(["running"], await Replicas());
        var scaled = (await StandIn.JsonAsync(dir, "fn", "scale", slug, "--policy", "manual", "--desired", "3", "--min", "1", "--max", "4")).Json!.Value;
        // The scale reply is compared as serialized JSON, so property names and their order are
        // checked as well as values.
        Assert.Equal("{\"slug\":\"" + slug + "\",\"policy\":\"manual\",\"desired\":3,\"min\":1,\"max\":4}", JsonSerializer.Serialize(scaled));
        var ids = (await StandIn.JsonAsync(dir, "fn", "replicas", slug)).Json!.Value.EnumerateArray().Select(r => r.GetProperty("id").GetString()!).ToArray();
        Assert.Equal(3, ids.Length);

        // restart and stop answer with a transitional status. The next listing shows the first
        // replica running again, the second stopped but still listed, and the third untouched.
        Assert.Equal("restarting", (await StandIn.JsonAsync(dir, "fn", "replicas", "restart", ids[0])).Json!.Value.GetProperty("status").GetString());
        Assert.Equal("stopping", (await StandIn.JsonAsync(dir, "fn", "replicas", "stop", ids[1], "--yes")).Json!.Value.GetProperty("status").GetString());
        Assert.Equal(["running", "stopped", "running"], await Replicas());

        // Only the stop is logged at warn level.
        var warn = (await StandIn.JsonAsync(dir, "fn", "logs", slug, "--level", "warn")).Json!.Value;
        Assert.Equal([$"replica {ids[1]} stopped"], warn.EnumerateArray().Select(l => l.GetProperty("Msg").GetString()!));
        // Plain output of the last two log lines. `at` is the restart line's index, which must be
        // found and come before the stop line, while the earlier scaling line falls outside the
        // tail.
        var tail = await CliRun.RunAsync(dir, null, "fn", "logs", slug, "--tail", "2");
        Assert.True(tail.Out.IndexOf($"replica {ids[0]} restarted") is >= 0 and var at && at < tail.Out.IndexOf($"replica {ids[1]} stopped"), tail.Out);
        Assert.DoesNotContain("scaled", tail.Out);
        // A --since one minute in the future leaves no lines.
        Assert.Empty((await StandIn.JsonAsync(dir, "fn", "logs", slug, "--since", DateTime.UtcNow.AddMinutes(1).ToString("o"))).Json!.Value.EnumerateArray());
    }
}
