namespace VelbeTec.Platform.Domain.Players;

using VelbeTec.Platform.Auth.Abstractions.Providers;

/// <summary>One provider's enablement, public fields and secret references for one project (design: <c>player-sso/design.md §1</c>).
///
/// Secret values are never stored here; <see cref="SecretRefs"/> holds unresolved references only.</summary>
public class PlayerAuthProviderConfig : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    /// <summary>
    /// The provider key; this entity holds one row per project and provider.
    /// </summary>
    public string ProviderId { get; set; } = string.Empty;
    public bool Enabled { get; set; }

    /// <summary>The provider's non-secret settings, keyed by field name.</summary>
    public Dictionary<string, object?> PublicFields { get; set; } = [];

    /// <summary>Each secret provider's own field name → the <c>IntegrationCredentialId</c> resolving that field's value; never the value itself (design: <c>player-sso/design.md §1</c>).</summary>
    public Dictionary<string, string> SecretRefs { get; set; } = [];

    public Connectivity Connectivity { get; set; }
    public string? RedirectUri { get; set; }

    public DateTime? LastTestedAt { get; set; }
    /// <summary>
    /// Cleared only by a new test; paired with LastTestedAt.
    /// </summary>
    public string? LastTestResult { get; set; }
}
