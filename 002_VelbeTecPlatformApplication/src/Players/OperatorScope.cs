namespace VelbeTec.Platform.Application.Players;

/// <summary>The set of (projectId, env) pairs an operator API token may act on. A scoped token is created
/// for one project and must not read, change, or revoke another project's players.</summary>
public sealed record OperatorScope(IReadOnlyCollection<string> ProjectIds, string? Env)
{
    /// <summary>True when the token covers the project and — if it is env-scoped — that exact env.</summary>
    public bool Covers(string projectId, string env)
        => ProjectIds.Contains(projectId) && (Env is null || string.Equals(Env, env, StringComparison.Ordinal));
}
