/*
 * Runs the CLI's init command in temp directories, with no login, and checks what it writes to
 * disk: a single function from --kind and --dir, and a solution with shared projects plus one
 * function. Generated platform.json files are read back through the application's
 * PlatformManifestReader.Parse, so they must satisfy that parser. Refused cases must leave the
 * target directory exactly as it was.
 */
using VelbeTec.Platform.Application.FunctionBuild;

namespace VelbeTec.Platform.Tests.Cli;

/// <summary>init scaffolds a function from the embedded templates, and a solution through the real dotnet.</summary>
[Collection(CliRun.Name)]
public class InitTests
{
    [Fact]
    public async Task Init_scaffolds_a_deployable_function_and_a_solution_with_its_projects()
    {
        var root = CliRun.TempDir();
        var fn = await CliRun.RunAsync(root, null, "init", "my-room", "--kind", "game_server",
            "--dir", Path.Combine(root, "fn"), "--json");
        Assert.Equal(0, fn.Exit);
        var manifest = PlatformManifestReader.Parse(File.ReadAllText(Path.Combine(root, "fn", "platform.json")));
        // The kebab-case name my-room turns into the Pascal-case MyRoom for the entry
        // (MyRoom.Server) and the project file MyRoom.csproj.
        Assert.Equal(("my-room", "game_server", "MyRoom.Server"), (manifest.Name, manifest.Kind, manifest.Entry));
        Assert.True(File.Exists(Path.Combine(root, "fn", "MyRoom.csproj")));

        var sln = await CliRun.RunAsync(root, null, "init", "--solution", "Acme", "--function", "lobby",
            "--kind", "cloud_function", "--dir", Path.Combine(root, "Acme"), "--json");
        Assert.Equal(0, sln.Exit);
        // The solution file's path is taken from the JSON output rather than built here, so the
        // test follows wherever init puts it.
        var solutionFile = sln.Json!.Value.GetProperty("solution_file").GetString()!;
        var text = File.ReadAllText(solutionFile);
        Assert.Contains("Acme.Shared.Contracts.csproj", text);
        Assert.Contains("Acme.Shared.Entities.csproj", text);
        Assert.Contains("Lobby.csproj", text);
        // No assertion: the test passes as long as the function's manifest under the lowercase
        // lobby directory parses without throwing.
        PlatformManifestReader.Parse(File.ReadAllText(Path.Combine(root, "Acme", "lobby", "platform.json")));
    }

    /// <summary>
    /// The first value is the expected error code and the rest are CLI arguments; {root} becomes
    /// the temp directory that already holds keep.txt, so the first case targets a non-empty
    /// directory, and the second uses a solution name starting with a digit.
    /// </summary>
    [Theory]
    [InlineData("target_not_empty", "init", "my-room", "--dir", "{root}")]
    [InlineData("usage_error", "init", "--solution", "1Acme")]
    public async Task Init_refuses_a_non_empty_directory_and_a_bad_solution_name(string code, params string[] args)
    {
        var root = CliRun.TempDir();
        File.WriteAllText(Path.Combine(root, "keep.txt"), "x");
        var run = await CliRun.RunAsync(root, null, [.. args.Select(a => a.Replace("{root}", root)), "--json"]);
        Assert.Equal(1, run.Exit);
        Assert.Equal(code, run.Code);
        // Only keep.txt remains, so neither refusal wrote anything into the directory.
        Assert.Equal(["keep.txt"], Directory.EnumerateFileSystemEntries(root).Select(Path.GetFileName));
    }
}
