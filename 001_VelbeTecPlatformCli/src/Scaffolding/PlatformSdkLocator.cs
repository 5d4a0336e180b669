namespace VelbeTec.Platform.Cli.Scaffolding;

/// <summary>
/// Finds a <c>VelbeTec.Platform.Sdk.csproj</c> checked out above a new project, so the scaffold references the SDK
/// project instead of its NuGet package. The walk looks in <c>VelbeTec.Platform.Sdk/</c> and
/// <c>src/VelbeTec.Platform.Sdk/</c> of each existing ancestor and stops at the repository root or after
/// <see cref="MaxLevels"/> parent steps.
/// </summary>
public static class PlatformSdkLocator
{
    public const string ProjectFileName = "VelbeTec.Platform.Sdk.csproj";

    private const int MaxLevels = 8;

    /// <summary>The SDK project's absolute path, or null when there is none nearby.</summary>
    public static string? Find(string startDirectory)
    {
        var directory = AncestorWalk.FirstExistingAncestor(startDirectory);
        for (var step = 0; directory is not null && step <= MaxLevels; directory = directory.Parent, step++)
        {
            foreach (var candidate in new[]
                     {
                         Path.Combine(directory.FullName, "VelbeTec.Platform.Sdk", ProjectFileName),
                         Path.Combine(directory.FullName, "src", "VelbeTec.Platform.Sdk", ProjectFileName),
                     })
            {
                if (File.Exists(candidate)) return candidate;
            }

            if (AncestorWalk.IsRepositoryRoot(directory.FullName)) return null;
        }
        return null;
    }
}
