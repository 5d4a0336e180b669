using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Organization;

/// <summary>
/// Shared organization role guard. `owner` and `admin` may perform managing actions; any other role, or no
/// membership at all, fails CLOSED with 403 `owner_required`. `actorId` of null/empty short-circuits to a
/// denial too, so a route that forgot to require authentication cannot bypass the guard.
/// </summary>
public static class OrgRoleGuard
{
    /// <summary>owner or admin of <paramref name="orgId"/> - otherwise OwnerRequired.</summary>
    public static async Task RequireOwnerOrAdminAsync(IOrgStore orgs, string orgId, string? actorId, CancellationToken ct)
    {
        var role = await RoleAsync(orgs, orgId, actorId, ct);
        // The comparison is exact and case-sensitive, so a role stored as "Owner" or "ADMIN" is
        // refused.
        if (role != "owner" && role != "admin") throw OwnerRequired("Only an owner or admin of the organization may do this.");
    }

    /// <summary>owner of <paramref name="orgId"/> - otherwise OwnerRequired.</summary>
    public static async Task RequireOwnerAsync(IOrgStore orgs, string orgId, string? actorId, CancellationToken ct)
    {
        var role = await RoleAsync(orgs, orgId, actorId, ct);
        if (role != "owner") throw OwnerRequired("Only the owner of the organization may do this.");
    }

    private static async Task<string?> RoleAsync(IOrgStore orgs, string orgId, string? actorId, CancellationToken ct)
    {
        // Missing inputs give a null role. Null never equals "owner" or "admin", so both checks
        // deny instead of failing on null.
        if (orgs is null || string.IsNullOrEmpty(orgId) || string.IsNullOrEmpty(actorId)) return null;
        return await orgs.FindMemberRoleAsync(orgId, actorId!, ct);
    }

    /// <summary>
    /// Both checks throw the same 403 owner_required code, even when admins are allowed too.
    /// </summary>
    private static DomainException OwnerRequired(string detail)
        => new(403, "owner_required", "Forbidden", detail, null);
}
