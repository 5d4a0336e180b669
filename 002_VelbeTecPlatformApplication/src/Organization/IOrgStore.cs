namespace VelbeTec.Platform.Application.Organization;

/// <summary>Organization persistence port.</summary>
public interface IOrgStore
{
    /// <summary>The role ("owner", "admin" or "member") of <paramref name="userId"/> in <paramref name="orgId"/>, or null when they are not a member.</summary>
    Task<string?> FindMemberRoleAsync(string orgId, string userId, CancellationToken ct);
}
