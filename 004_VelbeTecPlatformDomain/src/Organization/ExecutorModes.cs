namespace VelbeTec.Platform.Domain.Organization;

/// <summary>
/// Who hosts a project's game function (design: <c>project-executor-selection/design.md §1</c>).
/// </summary>
public static class ExecutorModes
{
    public const string PlatformCloudRun = "platform-cloud-run";
    public const string StudioInfra = "studio-infra";
    /// <summary>
    /// Known and accepted by IsKnown, but not offered unless enabled elsewhere.
    /// </summary>
    public const string PlatformInfra = "platform-infra";

    public static readonly IReadOnlyList<string> All = [PlatformCloudRun, StudioInfra, PlatformInfra];

    /// <summary>
    /// The modes offered by default.
    /// </summary>
    public static readonly IReadOnlyList<string> OfferedByDefault = [PlatformCloudRun, StudioInfra];

    /// <summary>
    /// Null or an unlisted mode is rejected; the match is exact and case-sensitive.
    /// </summary>
    public static bool IsKnown(string? mode) => mode is not null && All.Contains(mode, StringComparer.Ordinal);
}
