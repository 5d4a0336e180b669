namespace VelbeTec.Platform.Domain.Auth;

using VelbeTec.Platform.Domain.Common;

/// <summary>An operator's sign-in session; active while neither revoked nor expired.</summary>
public class Session : Entity
{
    public string UserId { get; set; } = string.Empty;
    public string? ActiveOrgId { get; set; }
    public string Provider { get; set; } = string.Empty;
    public string Device { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
    public string Ip { get; set; } = string.Empty;
    public DateTime LastActiveAt { get; set; }
    public DateTime ExpiresAt { get; set; }
    public DateTime? RevokedAt { get; set; }
}

/// <summary>A refresh token of a session, stored by hash; rotation revokes it and issues a successor in the same family.</summary>
public class RefreshToken : Entity
{
    public string UserId { get; set; } = string.Empty;
    public string SessionId { get; set; } = string.Empty;
    public string FamilyId { get; set; } = string.Empty;
    public string TokenHash { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public DateTime? RevokedAt { get; set; }
}

/// <summary>A user's link to an external identity provider.</summary>
public class UserProvider : Entity
{
    public string UserId { get; set; } = string.Empty;
    public string Provider { get; set; } = string.Empty;
    public string ProviderUserId { get; set; } = string.Empty;
}
