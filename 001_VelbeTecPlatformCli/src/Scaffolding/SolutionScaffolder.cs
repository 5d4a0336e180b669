using System.Linq;
using VelbeTec.Platform.Cli.Output;

namespace VelbeTec.Platform.Cli.Scaffolding;

/// <summary>What <c>velbetec new</c> produced. Enough for the caller to print a summary and for a test to assert on
/// exactly what was created.</summary>
public sealed record SolutionScaffoldResult(
    string Name,
    string Directory,
    string SolutionFile,
    IReadOnlyList<string> Projects,
    IReadOnlyList<string> Files);

/// <summary>
/// Turns nothing into a working solution: a directory holding a .sln plus two shared libraries. The design's whole
/// promise in one sentence — <c>new</c> through <c>deploy</c> is three commands and nothing is generated behind your
/// back — is kept by doing everything with the same `dotnet sln` / `dotnet new` the author would have typed.
/// </summary>
public sealed class SolutionScaffolder
{
    private readonly IProcessRunner _runner;
    private readonly ProjectScaffolder _projects = new();

    public SolutionScaffolder(IProcessRunner? runner = null)
    {
        _runner = runner ?? ProcessRunner.Default;
    }

    /// <summary>Creates a solution named <paramref name="name"/> in <paramref name="targetDirectory"/>
    /// (created if it does not exist; refused if it exists and is not empty).</summary>
    public SolutionScaffoldResult Scaffold(string name, string targetDirectory)
    {
        // The guard runs before CreateDirectory so an existing non-empty directory is refused
        // before anything is written; a missing or empty one passes.
        var directory = Path.GetFullPath(targetDirectory);
        ScaffoldGuards.RefuseNonEmptyDirectory(directory);
        Directory.CreateDirectory(directory);

        // The solution comes from `dotnet new sln` itself, so its file name and format are
        // whatever the installed SDK writes; LocateFreshSolution finds it rather than assuming an
        // extension.
        RunDotnet(directory, ["new", "sln", "-n", name], "create the solution file");
        var solutionFile = LocateFreshSolution(directory);

        var files = new List<string> { solutionFile };
        var projects = new List<string>();
        foreach (var suffix in new[] { "Shared.Contracts", "Shared.Entities" })
        {
            var projectName = name + "." + suffix;
            var projectDir = Path.Combine(directory, projectName);
            // The first path returned is taken to be the project file and is what gets added to
            // the solution; the rest are only recorded in the result.
            var made = _projects.ScaffoldSharedLibrary(projectDir, projectName);
            files.AddRange(made);
            projects.Add(projectName);
            // Both shared libraries go into the "Shared" solution folder rather than the solution
            // root.
            AddProject(solutionFile, made[0], solutionFolder: SharedSolutionFolder);
        }

        // .gitignore and README are plain text copies — no SDK involvement.
        var gitignore = Path.Combine(directory, ".gitignore");
        File.WriteAllText(gitignore, _projects.RenderTemplate("gitignore.tmpl", EmptyVars));
        files.Add(gitignore);

        var readme = Path.Combine(directory, "README.md");
        File.WriteAllText(readme, _projects.RenderTemplate("solution.README.md.tmpl",
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["SOLUTION_NAME"] = name,
                ["SOLUTION_FILE"] = Path.GetFileName(solutionFile),
            }));
        files.Add(readme);

        // Registered as solution items after both files exist on disk, so the solution lists only
        // files that were actually written.
        SolutionItems.Add(solutionFile, [".gitignore", "README.md"]);

        return new SolutionScaffoldResult(name, directory, solutionFile, projects, files);
    }

    /// <summary>`dotnet sln add` a project file, optionally into a solution folder.</summary>
    public void AddProject(string solutionPath, string projectPath, string? solutionFolder = null)
    {
        var args = new List<string> { "sln", solutionPath, "add" };
        if (solutionFolder is null)
        {
            args.Add("--in-root");
        }
        else
        {
            args.Add("--solution-folder");
            args.Add(solutionFolder);
        }
        args.Add(projectPath);
        // dotnet runs from the solution's own directory, resolved to a full path first so a
        // relative solutionPath still yields a directory.
        RunDotnet(Path.GetDirectoryName(Path.GetFullPath(solutionPath))!, args,
            "add " + Path.GetFileName(projectPath) + " to " + Path.GetFileName(solutionPath));
    }

    /// <summary>Whichever solution file `dotnet new sln` just wrote. Exactly one must exist — two would mean the
    /// directory was not as empty as it looked.</summary>
    private static string LocateFreshSolution(string dir)
    {
        // Counting after creation doubles as a second emptiness check: anything beyond the one new
        // file means the directory held a solution already.
        var all = SolutionLocator.EnumerateSolutionFiles(dir);
        if (all.Count == 1)
        {
            return all[0];
        }
        throw new CliError(
            all.Count == 0
                ? "`dotnet new sln` produced no solution file"
                : $"found {all.Count} solution files in {dir}, expected exactly one",
            all.Count == 0 ? null : "candidates: " + string.Join(", ", all.Select(Path.GetFileName)) + ".",
            "remove leftover .sln / .slnx files from the target directory and retry.",
            "solution_not_created", 1);
    }

    private void RunDotnet(string workingDirectory, IReadOnlyList<string> arguments, string what)
    {
        // Any non-OK result stops the scaffold at that step; files written by earlier steps stay
        // where they are.
        var result = _runner.Run("dotnet", arguments, workingDirectory);
        if (result.Ok)
        {
            return;
        }
        throw new CliError(
            "failed to " + what,
            $"`dotnet {string.Join(' ', arguments)}` exited with {result.ExitCode}." +
            (string.IsNullOrWhiteSpace(result.Diagnostics) ? string.Empty : "\n" + result.Diagnostics),
            "run the same command by hand to see the full output; the .NET SDK must be installed.",
            "dotnet_failed", 1);
    }

    private const string SharedSolutionFolder = "Shared";

    private static readonly Dictionary<string, string> EmptyVars = new(StringComparer.Ordinal);
}

public static class ScaffoldGuards
{
    /// <summary>Refuses a target that already has anything in it. Matching `dotnet new`'s own rule
    /// keeps `velbetec new` from ever merging a project into a directory the author did not mean.</summary>
    public static void RefuseNonEmptyDirectory(string directory)
    {
        var full = Path.GetFullPath(directory);
        // A missing directory counts as empty here; the caller creates it afterwards.
        if (!Directory.Exists(full))
        {
            return;
        }
        // Any entry at all, hidden files and subdirectories included, makes the directory
        // non-empty.
        if (!Directory.EnumerateFileSystemEntries(full).Any())
        {
            return;
        }
        throw new CliError(
            $"{full} already exists and is not empty",
            null,
            "pick another name, pass --dir <path>, or remove the directory first.",
            "target_not_empty", 1);
    }
}
