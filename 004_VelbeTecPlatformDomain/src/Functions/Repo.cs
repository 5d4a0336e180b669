namespace VelbeTec.Platform.Domain.Functions;

using VelbeTec.Platform.Domain.Common;

/// <summary>The source repository connected to a project (at most one per project).</summary>
public class Repo : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Provider { get; set; } = string.Empty;
    public string Org { get; set; } = string.Empty;
    public string RepoName { get; set; } = string.Empty;
    public string DefaultBranch { get; set; } = "main";
    public bool Connected { get; set; }
}
