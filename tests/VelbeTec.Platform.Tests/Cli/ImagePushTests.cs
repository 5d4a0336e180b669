/*
 * Drives the CLI's image push command end to end against the shared StandIn fixture, putting the
 * repo's stubs/docker directory first on PATH so the CLI runs that docker executable. WithPath
 * swaps PATH and DOCKER_CONFIG for one CLI call and restores them afterwards, so every call that
 * needs this docker must go through it. The first test pushes a freshly initialised game_server
 * project with --roll and checks the rollout report. The second checks tag reuse, --overwrite and
 * the error when no docker is on PATH.
 */
namespace VelbeTec.Platform.Tests.Cli;

/// <summary>C18: image push through the docker stand-in (the repo's stubs/docker first on PATH) to the stand-in's registry.</summary>
[Collection(StandInCollection.Name)]
public class ImagePushTests(StandIn api)
{
    /// <summary>
    /// Resolved once per class from the directory holding the solution file, so the path does not
    /// depend on where the test binaries are placed.
    /// </summary>
    private static readonly string DockerStandIn = Path.Combine(RepoRoot(), "stubs", "docker");

    [Fact]
    public async Task Image_push_builds_a_generated_dockerfile_pushes_and_rolls_the_pool()
    {
        var dir = await api.LoginAsync();
        var src = Path.Combine(CliRun.TempDir(), "arena");
        Assert.Equal(0, (await CliRun.RunAsync(dir, null, "init", "arena", "--kind", "game_server", "--dir", src)).Exit);
        // A random eight-hex-character tag keeps this push from meeting a tag pushed earlier to
        // the fixture, which is shared by the whole collection.
        var tag = "t" + Guid.NewGuid().ToString("N")[..8];

        // Prepending rather than replacing PATH keeps the rest of the tools reachable while making
        // the stubs/docker entry win the lookup.
        var push = await WithPath(DockerStandIn + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"),
            () => StandIn.JsonAsync(dir, "image", "push", "--slug", "arena", "--src", src, "--tag", tag, "--roll"));

        // The second argument is the failure message, so a failed push shows the CLI's stderr.
        Assert.True(push.Exit == 0, push.Err);
        var json = push.Json!.Value;
        Assert.True(json.GetProperty("generatedDockerfile").GetBoolean());
        Assert.Equal(("amd64", "converged"), (json.GetProperty("architecture").GetString(), json.GetProperty("rollout").GetString()));
        Assert.StartsWith("sha256:", json.GetProperty("digest").GetString());
        // The fixture starts with a pool for the arena slug (arena@fra-1:2), which is why both the
        // init name and --slug are arena; after --roll that pool should report the new tag and
        // zero processes on an older version.
        var pool = json.GetProperty("pools")[0];
        Assert.Equal((tag, 0), (pool.GetProperty("imageVersion").GetString(), pool.GetProperty("processesOnOlderVersion").GetInt32()));
    }

    [Fact]
    public async Task Image_push_refuses_a_pushed_tag_unless_overwritten_and_reports_a_missing_docker()
    {
        var dir = await api.LoginAsync();
        var src = CliRun.TempDir();
        File.WriteAllText(Path.Combine(src, "Dockerfile"), "FROM scratch\n");
        // A fresh slug per run and one argument array reused, so the second call repeats the first
        // exactly and only the tag state on the fixture differs.
        string[] push = ["image", "push", "--slug", "img-" + Guid.NewGuid().ToString("N")[..8], "--src", src, "--tag", "v1"];
        var withStandIn = DockerStandIn + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");

        // First push of v1 succeeds, the identical push is refused as image_tag_exists, and adding
        // --overwrite lets the same tag through.
        Assert.Equal(0, (await WithPath(withStandIn, () => StandIn.JsonAsync(dir, push))).Exit);
        Assert.Equal("image_tag_exists", Code(await WithPath(withStandIn, () => StandIn.JsonAsync(dir, push))));
        Assert.Equal(0, (await WithPath(withStandIn, () => StandIn.JsonAsync(dir, [.. push, "--overwrite"]))).Exit);

        // Drops every PATH directory that holds a file named docker, so neither the stubs/docker
        // entry nor any installed docker can be found.
        var noDocker = string.Join(Path.PathSeparator, Environment.GetEnvironmentVariable("PATH")!.Split(Path.PathSeparator)
            .Where(d => !File.Exists(Path.Combine(d, "docker"))));
        // push[..^1] removes the trailing "v1" and "v2" is appended, so the refusal cannot come
        // from the tag already existing and must come from docker being missing.
        Assert.Equal("docker_unavailable", Code(await WithPath(noDocker, () => StandIn.JsonAsync(dir, [.. push[..^1], "v2"]))));
    }

    private static string? Code(CliRun.Result run)
    {
        // Asserting exit 1 here means a test that compares only the returned code also proves the
        // command failed.
        Assert.Equal(1, run.Exit);
        return run.Code;
    }

    /// <summary>Runs with PATH set (and docker logins kept in a temp dir); both are restored after.</summary>
    private static async Task<T> WithPath<T>(string path, Func<Task<T>> run)
    {
        // Both values are captured before changing them; the finally block restores them even if
        // the call throws.
        var (oldPath, oldConfig) = (Environment.GetEnvironmentVariable("PATH"), Environment.GetEnvironmentVariable("DOCKER_CONFIG"));
        Environment.SetEnvironmentVariable("PATH", path);
        // A fixed directory name, so every call in a run sees the same docker config and any login
        // written by one push is there for the next.
        Environment.SetEnvironmentVariable("DOCKER_CONFIG", Path.Combine(Path.GetTempPath(), "velbetec-test-docker"));
        // Environment variables are process-wide; this relies on StandInCollection disabling
        // parallel runs so no other test sees the swapped PATH.
        try { return await run(); }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", oldPath);
            Environment.SetEnvironmentVariable("DOCKER_CONFIG", oldConfig);
        }
    }

    private static string RepoRoot()
    {
        // Walks up from the test binaries' directory until it finds VelbeTec.Platform.slnx,
        // assuming the output sits beneath the solution directory.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "VelbeTec.Platform.slnx"))) dir = dir.Parent!;
        return dir.FullName;
    }
}
