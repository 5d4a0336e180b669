namespace VelbeTec.Platform.Domain.Auth;

using VelbeTec.Platform.Domain.Common;

/// <summary>User entity (shared identity across orgs, DG-5).</summary>
public class User : Entity
{
    public string Email { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string? AvatarUrl { get; set; }
    /// <summary>
    /// PendingKind and PendingCommitAfter are both nullable and are meant to be set together for a
    /// pending action.
    /// </summary>
    public string? PendingKind { get; set; } // 'register' | 'promote'
    public DateTime? PendingCommitAfter { get; set; }
    /// <summary>
    /// Marks a soft delete; DeletePurgeAt holds the time for the later purge.
    /// </summary>
    public DateTime? DeletedAt { get; set; } // additive: soft-delete bookkeeping
    public DateTime? DeletePurgeAt { get; set; } // additive: soft-delete bookkeeping
}
