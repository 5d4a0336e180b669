namespace VelbeTec.Platform.Application.Health;

/// <summary>
/// The project status page (<c>platform_contracts.md</c> "Project health page (the Vercel analog)"): one
/// environment's functions with live replica counts and deploy ids, plus the recent deploy ledger and the
/// env's channel pointers. Local deploys are excluded from the ledger; the endpoint is session-only (admin
/// tokens answer 401) and rate-limited per operator.
/// </summary>
public interface IProjectStatusService
{
    /// <summary>Assembled status; <c>ProjectNotFoundException</c> when the project id does not resolve. The project
    /// <i>role</i> is exposed on the response and drives the UI's which-function/channel bindings to show — a health
    /// signal, not a gate (the endpoint stays session-only).</summary>
    Task<ProjectStatusModel> GetAsync(string projectSlug, string env, CancellationToken ct);
}
