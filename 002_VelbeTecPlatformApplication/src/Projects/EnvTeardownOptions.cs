namespace VelbeTec.Platform.Application.Projects;

/// <summary>
/// What runs alongside a pool's machines when its environment goes away.
/// </summary>
/// <param name="PartOfProjectTeardown">
/// True when the whole project is going (delete or reset), not just one environment; the cleanup
/// of project-wide resources is then left to the project-level teardown, which runs it once.
/// </param>
public sealed record EnvTeardownOptions(bool PartOfProjectTeardown)
{
    /// <summary>
    /// A single environment is going away, so its own teardown also cleans project-wide resources.
    /// </summary>
    public static readonly EnvTeardownOptions Standalone = new(PartOfProjectTeardown: false);
    /// <summary>
    /// The project-level teardown cleans project-wide resources once, instead of each environment
    /// doing it.
    /// </summary>
    public static readonly EnvTeardownOptions ProjectTeardown = new(PartOfProjectTeardown: true);
}
