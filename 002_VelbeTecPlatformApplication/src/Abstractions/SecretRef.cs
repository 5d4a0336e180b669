namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>Thrown when no secret material exists for a secret reference.</summary>
public sealed class SecretNotFoundException : Exception
{
    /// <summary>
    /// The reference text appears verbatim in the exception message, in whatever form the caller
    /// passes it.
    /// </summary>
    public SecretNotFoundException(string secretRef)
        : base($"Secret not found: {secretRef}")
    {
    }
}

/// <summary>
/// Structured reference into the secret store: organization, project,
/// environment and platform. Immutable.
/// </summary>
public sealed record SecretRef(
    string OrgId,
    string ProjectId,
    string Env,
    string PlatformId)
{
    /// <summary>
    /// The secret-store path for this ref:
    /// velbetec/integrations/&lt;orgId&gt;/&lt;projectId&gt;/&lt;env&gt;/&lt;platformId&gt;.
    /// </summary>
    public string ToPath() => $"velbetec/integrations/{OrgId}/{ProjectId}/{Env}/{PlatformId}";
}
