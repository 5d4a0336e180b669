namespace VelbeTec.Platform.Domain.ApiKeys;

using VelbeTec.Platform.Domain.Common;

/// <summary>API key entity (DG-2: the type discriminator is the load-bearing UX axis).</summary>
public class ApiKey : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = "server"; // 'server' | 'analytics' | 'service'
    public string Env { get; set; } = "prod"; // 'prod' | 'sandbox'
    /// <summary>
    /// Prefix is stored apart from the hash, so a key can be shown or told apart without its
    /// secret.
    /// </summary>
    public string Prefix { get; set; } = string.Empty; // e.g., 'pk_srv_'
    /// <summary>
    /// Holds only a hash of the current secret, so the raw key cannot be recovered from this row.
    /// </summary>
    public string SecretCurrentHash { get; set; } = string.Empty; // hashed
    public string Status { get; set; } = "active"; // 'active' | 'revoked' | 'expired'
    public string? CreatedById { get; set; }
    public DateTime? LastUsedAt { get; set; }
    public DateTime? RevokedAt { get; set; }
    public string? RevokedById { get; set; }
    /// <summary>
    /// 'rotate' or 'revoke' waiting to take effect once PendingCommitAfter has passed.
    /// </summary>
    public string? PendingKind { get; set; } // 'rotate' | 'revoke'
    public DateTime? PendingCommitAfter { get; set; }
    public DateTime? RenamedAt { get; set; } // additive: rename bookkeeping
    public DateTime? RotatedAt { get; set; } // additive: rotate bookkeeping
}
