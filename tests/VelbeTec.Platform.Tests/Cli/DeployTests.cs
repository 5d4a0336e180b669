using System.Text.Json;

namespace VelbeTec.Platform.Tests.Cli;

/// <summary>C6 fn deploy and C7 publish of projects scaffolded by init, through the stand-in (one phase per 3 s poll).</summary>
[Collection(StandInCollection.Name)]
public class DeployTests(StandIn api)
{
    /// <summary>
    /// Runs `init` with --json appended and fails the test with stderr as the message if it exits
    /// nonzero. It returns the last argument, which callers pass as the --dir target, so the
    /// scaffolded path comes back.
    /// </summary>
    private static async Task<string> InitAsync(string dir, params string[] args)
    {
        var run = await CliRun.RunAsync(dir, null, ["init", .. args, "--json"]);
        Assert.True(run.Exit == 0, run.Err);
        return args[^1];
    }

    /// <summary>
    /// Reads `fn list` and picks the row with this slug. The cast to a nullable element makes
    /// FirstOrDefault give null for a missing function instead of a default JsonElement.
    /// </summary>
    private static async Task<JsonElement?> FunctionAsync(string dir, string slug)
    {
        var list = await StandIn.JsonAsync(dir, "fn", "list");
        return list.Json!.Value.EnumerateArray().Cast<JsonElement?>().FirstOrDefault(f => f!.Value.GetProperty("slug").GetString() == slug);
    }

    [Fact]
    public async Task Deploy_of_an_init_project_dry_runs_without_sending_then_goes_live()
    {
        var dir = await api.LoginAsync();
        var src = await InitAsync(dir, "dep-live", "--kind", "cloud_function", "--dir", Path.Combine(dir, "src"));
        string[] deploy = ["fn", "deploy", "--slug", "dep-live", "--kind", "cloud_function", "--src", src];
        // An in-tree project's reference out of the source tree is vendored like the root's own.
        Directory.CreateDirectory(Path.Combine(src, "Lib"));
        Directory.CreateDirectory(Path.Combine(dir, "Shared"));
        File.WriteAllText(Path.Combine(dir, "Shared", "Shared.csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\" />");
        // With src = dir/src and Lib = dir/src/Lib, the path ../../Shared from Lib lands on
        // dir/Shared, outside the source tree, which is why Shared is expected among
        // vendoredProjects.
        File.WriteAllText(Path.Combine(src, "Lib", "Lib.csproj"),
            "<Project Sdk=\"Microsoft.NET.Sdk\"><ItemGroup><ProjectReference Include=\"../../Shared/Shared.csproj\" /></ItemGroup></Project>");
        var csproj = Directory.GetFiles(src, "*.csproj").Single();
        // Inserts the Lib reference just before the closing tag of the scaffolded root project, so
        // Shared is reached only through Lib.
        File.WriteAllText(csproj, File.ReadAllText(csproj).Replace("</Project>", "<ItemGroup><ProjectReference Include=\"Lib/Lib.csproj\" /></ItemGroup></Project>"));

        var dry = await StandIn.JsonAsync(dir, [.. deploy, "--dry-run"]);
        Assert.Equal(0, dry.Exit);
        Assert.True(dry.Json!.Value.GetProperty("dryRun").GetBoolean());
        Assert.Equal("VelbeTec.Sdk", dry.Json.Value.GetProperty("packages")[0].GetProperty("id").GetString());
        Assert.Equal("Shared", dry.Json.Value.GetProperty("vendoredProjects").EnumerateArray().Single().GetString());
        // The dry run must not create the function, so the lookup still finds nothing.
        Assert.Null(await FunctionAsync(dir, "dep-live"));

        var run = await StandIn.JsonAsync(dir, [.. deploy, "--tag", "ver2"]);
        Assert.True(run.Exit == 0, run.Err);
        Assert.Equal("deployed", run.Json!.Value.GetProperty("status").GetString());
        Assert.Equal("deployed", (await FunctionAsync(dir, "dep-live"))!.Value.GetProperty("deploy_status").GetString());
        var id = run.Json.Value.GetProperty("deployment_id").GetString()!;
        // The same deployment read back by its id reports the final phase.
        Assert.Equal("deployed", (await StandIn.JsonAsync(dir, "fn", "deploys", "get", id)).Json!.Value.GetProperty("phase").GetString());
    }

    /// <summary>A manifest the reader refuses stops the CLI before the upload (exit 1, nothing sent); one it accepts
    /// but the platform's bundle check refuses (kind other than --kind) fails the deployment (exit 3).</summary>
    [Theory]
    [InlineData("dep-bad-json", "\"kind\": \"nonsense\"", 1, "invalid_manifest")]
    [InlineData("dep-bad-kind", "\"kind\": \"game_server\"", 3, "failed")]
    public async Task A_bad_manifest_fails_the_deploy(string slug, string kind, int exit, string what)
    {
        var dir = await api.LoginAsync();
        var src = await InitAsync(dir, slug, "--kind", "cloud_function", "--dir", Path.Combine(dir, "src"));
        var manifest = Path.Combine(src, "platform.json");
        // Relies on init writing the kind as exactly "kind": "cloud_function"; the case's text
        // replaces it.
        File.WriteAllText(manifest, File.ReadAllText(manifest).Replace("\"kind\": \"cloud_function\"", kind));

        var run = await StandIn.JsonAsync(dir, "fn", "deploy", "--slug", slug, "--kind", "cloud_function", "--src", src);
        Assert.Equal(exit, run.Exit);
        // Exit 3 means the deploy was sent and then failed, so the function exists with a failed
        // status and the message names the manifest's kind. Exit 1 means the CLI refused before
        // sending, so the error code comes from stderr and no function exists.
        if (exit == 3)
        {
            Assert.Equal(what, run.Json!.Value.GetProperty("status").GetString());
            Assert.Contains("game_server", run.Json.Value.GetProperty("message").GetString());
            Assert.Equal("failed", (await FunctionAsync(dir, slug))!.Value.GetProperty("deploy_status").GetString());
        }
        else
        {
            Assert.Equal(what, run.Code);
            Assert.Null(await FunctionAsync(dir, slug));
        }
    }

    [Fact]
    public async Task Publish_plans_and_deploys_each_function_of_an_init_solution()
    {
        var dir = await api.LoginAsync();
        var sln = Path.Combine(dir, "Pub");
        await InitAsync(dir, "--solution", "Pub", "--function", "pub-a", "--dir", sln);
        // pub-b is scaffolded inside the solution folder, and the results below show publish
        // deploying it alongside pub-a.
        await InitAsync(dir, "pub-b", "--dir", Path.Combine(sln, "pub-b"));

        var run = await StandIn.JsonAsync(dir, "publish", "--src", sln, "--yes", "--parallel", "2");
        Assert.True(run.Exit == 0, run.Err);
        var results = run.Json!.Value.GetProperty("results").EnumerateArray()
            .Select(r => (r.GetProperty("slug").GetString(), r.GetProperty("action").GetString(), r.GetProperty("status").GetString()));
        // The comparison is ordered, so results must list pub-a before pub-b even with two deploys
        // allowed at once.
        Assert.Equal([("pub-a", "deploy", "deployed"), ("pub-b", "deploy", "deployed")], results);

        var plan = await StandIn.JsonAsync(dir, "publish", "--src", sln, "--dry-run", "--only", "pub-b");
        Assert.Equal(0, plan.Exit);
        // Once both functions exist, a dry-run plan limited to pub-b has one entry whose action is
        // update rather than deploy.
        Assert.Equal("update", plan.Json!.Value.GetProperty("plan").EnumerateArray().Single().GetProperty("action").GetString());
    }
}
