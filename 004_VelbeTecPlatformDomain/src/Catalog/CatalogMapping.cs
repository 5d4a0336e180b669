namespace VelbeTec.Platform.Domain.Catalog;

using VelbeTec.Platform.Domain.Common;

/// <summary>CatalogMapping entity - DG-3: first-class table (NOT canvas-aware embedded collection).
/// CO-001 §323-§348 - spec requires "queryable independently, has its
/// own updatedAt/lastSyncAttemptedAt/lastSyncSucceededAt, has its own state machine".
/// Too much state for an embedded sub-doc. Lives in dedicated table from day one.
/// </summary>
public class CatalogMapping : Entity
{
    public string CatalogItemId { get; set; } = string.Empty;
    /// <summary>
    /// Expected to hold one of the platform ids used by Integration.PlatformId.
    /// </summary>
    public string PlatformId { get; set; } = string.Empty;
    public string Sku { get; set; } = string.Empty;
    /// <summary>
    /// 'not_configured' is the default, so a new mapping has not synced until the sync flow changes
    /// this.
    /// </summary>
    public string SyncStatus { get; set; } = "not_configured"; // 'not_configured' | 'syncing' | 'healthy' | 'no_long_a' | 'failed' | 'archived'
    public Dictionary<string, LocalizedContent> Localizations { get; set; } = new();
    public MappingFlags Flags { get; set; } = new();

    // Sync lifecycle (CO-001 §346-§347)
    public DateTime? LastSyncAttemptedAt { get; set; }
    public DateTime? LastSyncSucceededAt { get; set; }

    // Platform-specific state (CO-001 §402-§408)
    public string? PlatformState { get; set; } // 'Available' | 'PendingSubmission' | 'WaitingForReview' | 'ReadyForSale' | 'RemovedFromSale' | 'Developed' | 'Published' | 'DeveloperRemoved' (DG-12)
    public string? PlatformProductType { get; set; } // 'managed_product' | 'product'
    /// <summary>
    /// Null when there is no error recorded.
    /// </summary>
    public MappingError? Error { get; set; }
}

/// <summary>Money value with currency (CO-001 §291-§294).</summary>
public sealed class MoneyValue
{
    public decimal Amount { get; set; }
    public string Currency { get; set; } = "USD";
}

/// <summary>Mapping flags (CO-001 §398-§401).</summary>
public sealed class MappingFlags
{
    public List<string> AvailableTerritories { get; set; } = new();
    /// <summary>
    /// Nullable, so "not set" can be told apart from false.
    /// </summary>
    public bool? AvailableInAllTerritories { get; set; }
    public bool? FamilySharable { get; set; } // GP only (DG-12); null on Apple/Huawei
    public bool? ContentHosting { get; set; } // Apple only; null on GP/Huawei
}

/// <summary>Mapping error (CO-001 §386-§388).</summary>
public sealed class MappingError
{
    public string Code { get; set; } = "unknown";
    public string Message { get; set; } = string.Empty;
    /// <summary>
    /// Null for adapter errors, because no platform responded.
    /// </summary>
    public int? PlatformResponseCode { get; set; } // http status from platform; null for adapter errors
    /// <summary>
    /// Set only for rate limits; retries should not run before this time.
    /// </summary>
    public DateTime? RetryAfter { get; set; } // for rate limits
    public string? HintUrl { get; set; } // "Open in Google Play" deep link
}

/// <summary>Legacy compatibility type. The spec names this entity CatalogMapping; keep the old name
/// only so the existing baseline migration/snapshot remains reproducible for local databases.</summary>
[Obsolete("Use CatalogMapping. This type exists only to satisfy historical EF migration snapshots.")]
public sealed class PlatformMapping { }
