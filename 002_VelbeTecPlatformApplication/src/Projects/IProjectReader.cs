namespace VelbeTec.Platform.Application.Projects;

// read-side project queries
public interface IProjectReader
{
    /// <summary>
    /// These calls are synchronous, unlike the stores. This one takes only a project id, with no
    /// org.
    /// </summary>
    bool IsExampleProject(string projectId);

    // false when the project is unknown or not live under the org
    bool IsLiveInOrg(string projectId, string orgId);
    // the project's org id
    string FindOrgId(string projectId);
    // the live project id for a slug within one org; null = unknown
    string? FindLiveIdBySlugInOrg(string slug, string orgId);
}
