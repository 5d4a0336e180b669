namespace VelbeTec.Platform.Application.Projects;

// stops and resumes an env's spend sources when it is deactivated or restored
public interface IDeactivationSpendStop
{
    /// <summary>
    /// Both take one (project, env). Resume is the counterpart of Stop for that same pair.
    /// </summary>
    Task StopAsync(string projectId, string env, CancellationToken ct);
    Task ResumeAsync(string projectId, string env, CancellationToken ct);
}
