namespace VelbeTec.Platform.Domain.Catalog;

/// <summary>
/// Per-(project, platform) integration. The Secrets tab and Pull/Push tabs both bind here.
/// Catalog endpoints (Pull/Push) read the same row.
/// </summary>
public class Integration : Common.Entity, Common.IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    /// <summary>'google-play' | 'app-store' | 'huawei'</summary>
    public string PlatformId { get; set; } = string.Empty;

    /// <summary>
    /// Connected, ConnectedAt and ConnectedBy describe one connection event and are updated
    /// together.
    /// </summary>
    public bool Connected { get; set; }
    public DateTime? ConnectedAt { get; set; }
    public string? ConnectedBy { get; set; }

    /// <summary>Masked credential string (e.g. "<redacted>"). Real
    /// credentials are NOT in the Domain — they go to a SecretsProvider and
    /// only a reference comes back here.</summary>
    public string? CredentialsMasked { get; set; }

    /// <summary>Reference into the SecretsProvider — never the raw secret.</summary>
    public string? SecretRef { get; set; }

    /// <summary>
    /// Free text with no fixed set of values in this type.
    /// </summary>
    public string? LastSyncStatus { get; set; }
    public DateTime? LastSyncAt { get; set; }

    /// <summary>
    /// Values are typed as object, so readers must handle any value type.
    /// </summary>
    public Dictionary<string, object> Metadata { get; set; } = new();

    /// <summary>Platform-specific integration settings (CO-001 platformSettings).</summary>
    public IntegrationSettings Settings { get; set; } = new();

    /// <summary>Whether catalog sync auto-runs on publish.</summary>
    public bool AutoSyncOnPublish { get; set; } = true;
}

/// <summary>Integration settings stored in platformSettings JSONB (CO-001 §218-§250).</summary>
public sealed class IntegrationSettings
{
    /// <summary>Treat unexpected Inactive as infra_mismatch</summary>
    public bool TreatInactiveAsMismatch { get; set; }

    /// <summary>Auto-sync on publish</summary>
    public bool AutoSyncOnPublish { get; set; } = true;

    /// <summary>Syncing locale scope</summary>
    public string SyncLocales { get; set; } = "base_only";
}
