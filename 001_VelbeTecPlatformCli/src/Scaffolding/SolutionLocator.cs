using VelbeTec.Platform.Cli.Output;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VelbeTec.Platform.Cli.Scaffolding;

/// <summary>
/// Finds the solution the shared projects belong in - a structural ancestor walk from the
/// working directory.
/// <list type="bullet">
///   <item>the walk operates on <i>existing</i> ancestors only, so a nonexistent named
///         directory can never cost walk steps;</item>
///   <item>a hard-stop step count: at most <see cref="MaxLevels"/> parent steps are taken,
///         then the walk aborts with nothing, rather than guess at a distant parent.</item>
/// </list>
/// A directory named <c>bin</c> or <c>obj</c> is a build-output copy, never a real
/// repository, so the walk aborts there too.
/// </summary>
public static class SolutionLocator
{
    public const string ContractsSuffix = "Shared.Contracts";
    public const string EntitiesSuffix = "Shared.Entities";

    private const int MaxLevels = 8;

    /// <summary>
    /// Returns the solution to add shared projects to, or <c>null</c> when the walk finds
    /// none - <c>null</c> is the designed "scaffold standalone and say so" outcome.
    /// </summary>
    public static SolutionLocation? Find(string startDirectory)
    {
        // The walk starts at the nearest existing ancestor, so a start directory that does not
        // exist yet still finds its solution.
        DirectoryInfo? directory = AncestorWalk.FirstExistingAncestor(startDirectory);
        // Step runs 0 through MaxLevels inclusive, so the start directory plus up to eight parents
        // are examined: nine directories in all.
        for (var step = 0; directory is not null && step <= MaxLevels; directory = directory.Parent, step++)
        {
            // This is checked before looking for solution files, so a solution copied into bin or
            // obj is never picked up.
            if (IsBuildOutput(directory.Name))
            {
                return null;
            }

            var candidates = EnumerateSolutionFiles(directory.FullName);
            // Foo.sln and Foo.slnx together count as two candidates and stop the command here.
            if (candidates.Count > 1)
            {
                // Two readings of one directory - guessing silently puts a shared project
                // into a solution nobody means, so the command stops and names the ambiguity.
                throw new CliError(
                    $"more than one solution file in {directory.FullName}",
                    "candidates: " + string.Join(", ", candidates.Select(Path.GetFileName)) + ".",
                    "leave one solution file in that directory, or scaffold into a directory of its own with --dir.",
                    "ambiguous_solution");
            }

            if (candidates.Count == 1)
            {
                return new SolutionLocation(candidates[0], directory.FullName);
            }

            // Reaching the repository root with nothing found ends the walk.
            if (AncestorWalk.IsRepositoryRoot(directory.FullName))
            {
                // The repository-root check runs after this directory's own solution files are
                // checked, so a solution at the root itself is still found.
                return null;
            }
        }

        // Reached when the step limit is used up or the filesystem root's Parent is null.
        return null;
    }

    /// <summary>
    /// The <c>.sln</c> and <c>.slnx</c> files directly in a directory, sorted
    /// case-insensitively. Two files of the same name under different extensions
    /// (<c>Foo.sln</c> and <c>Foo.slnx</c>) are both reported - the ambiguity is real and the
    /// command surfaces it like any other.
    /// </summary>
    public static IReadOnlyList<string> EnumerateSolutionFiles(string directory) =>
        Directory.EnumerateFiles(directory, "*.sln", SearchOption.TopDirectoryOnly)
            .Concat(Directory.EnumerateFiles(directory, "*.slnx", SearchOption.TopDirectoryOnly))
            .OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
            .ToList();

    public static bool IsSolutionFile(string path) =>
        path.EndsWith(".sln", StringComparison.OrdinalIgnoreCase)
        || path.EndsWith(".slnx", StringComparison.OrdinalIgnoreCase);

    private static bool IsBuildOutput(string directoryName) =>
        directoryName.Equals("bin", StringComparison.OrdinalIgnoreCase)
        || directoryName.Equals("obj", StringComparison.OrdinalIgnoreCase);
}

/// <summary>
/// Where the shared projects are to land: a solution and the directory it sits in.
/// <see cref="SharedProjectPath"/> gives the inner layout,
/// <c>&lt;Name&gt;.&lt;suffix&gt;/&lt;Name&gt;.&lt;suffix&gt;.csproj</c>.
/// </summary>
public sealed record SolutionLocation(string SolutionPath, string SolutionDirectory)
{
    /// <summary>
    /// For C:\repo\Shop.sln the name is "Shop", so SharedProjectPath("Shared.Contracts") gives
    /// C:\repo\Shop.Shared.Contracts\Shop.Shared.Contracts.csproj.
    /// </summary>
    public string Name => Path.GetFileNameWithoutExtension(SolutionPath);

    public string SharedProjectPath(string suffix) =>
        Path.Combine(SolutionDirectory, $"{Name}.{suffix}", $"{Name}.{suffix}.csproj");
}
