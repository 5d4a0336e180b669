namespace VelbeTec.Platform.Application.FunctionBuild;

/// <summary>
/// Generates function build output from one manifest.
/// <paramref name="userSourceFiles"/> is the developer's own .cs text set,
/// keyed by version-directory-relative path.
/// </summary>
public interface IFunctionSourceGenerator
{
    /// <summary>
    /// Returns the raw text lines of the new <c>functions:</c> block.
    /// </summary>
    IReadOnlyList<string> Generate(PlatformManifest manifest, string targetDirectory, IReadOnlyDictionary<string, string> userSourceFiles);
}
