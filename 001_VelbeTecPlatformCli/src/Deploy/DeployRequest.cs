namespace VelbeTec.Platform.Cli.Deploy;

/// <summary>
/// Normalised deploy invocation.
/// </summary>
public sealed record DeployRequest(
    string Slug,
    string Kind,
    string Source,
    string Language,
    string Env,
    string? Tag = null,
    int PollTimeoutSeconds = 1200,
    bool Detach = false);
