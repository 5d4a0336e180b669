using VelbeTec.Platform.Application.FunctionBuild;

namespace VelbeTec.Platform.Cli.Deploy;

/// <summary>Summary of a <c>deploy --dry-run</c> without talking to the Platform.</summary>
public sealed record DryRunResult(
    string Slug,
    string Kind,
    string Language,
    string Env,
    string? Tag,
    int Files,
    long Bytes,
    IReadOnlyList<string> VendoredProjects,
    IReadOnlyList<UserPackageReference> Packages);
