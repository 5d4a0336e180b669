using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Organization;

public class OrgMemberProject
{
    public string ProjectId { get; set; } = string.Empty;
    /// <summary>
    /// A grant with CanSee false is treated the same as having no grant at all.
    /// </summary>
    public bool CanSee { get; set; }
}

public class Project : Entity, IOrgScoped
{
    public string OrgId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public string? LogoUrl { get; set; }
    public string Region { get; set; } = "us-east-1";
    public string IconColor { get; set; } = "violet";
    public string IconInitials { get; set; } = string.Empty;
    public string State { get; set; } = "active";
    public string? ExampleGame { get; set; }
    public string? Description { get; set; }
    public DateTime? LastOpenedAt { get; set; }

    /// <summary>Cached 24h Functions dashboard aggregates, read by the project list without a
    /// cross-service fetch on the request path (design: <c>functions/design.md §5</c>). Null until the first projection completes.</summary>
    public FunctionsDashboardSnapshot? FunctionsDashboard24h { get; set; }

    public DateTime? SlugsChangedAt { get; set; }
    public DateTime? DeletedAt { get; set; }

    // Two-phase intent fields (design: <c>data-management/design.md §5</c>, write-ordering).
    public string? PendingKind { get; set; }
    /// <summary>
    /// The pending change should not be committed before this time.
    /// </summary>
    public DateTime? PendingCommitAfter { get; set; }

    // Env deactivation (design: <c>data-management/design.md §18</c>). Irreversible — the only reversal is deletion.
    public DateTime? DeactivatedAt { get; set; }
    public string? DeactivationError { get; set; }

    // Project-delete grace. <c>PurgeAt = DeletedAt + 30d</c>; a sweep hard-deletes undisputed projects past it. <c>PurgeHold</c>
    // freezes the purge clock without losing the original deadline — <c>platform-dispute</c> sets it when a dispute opens against
    // this owner, so the respond→review→decide flow can never race a hard-delete of the project it concerns (platform-dispute
    // design.md §9). <c>PurgeError</c> records a sweep's failed deletion against this project for the operator console.
    public DateTime? PurgeAt { get; set; }
    /// <summary>
    /// Setting this pauses the purge without moving PurgeAt, so the original deadline still stands
    /// after the hold is cleared.
    /// </summary>
    public string? PurgeHold { get; set; }
    public string? PurgeError { get; set; }
}

/// <summary>A reserved project slug or env name (design: <c>server-port/design.md §12.5</c>).</summary>
public class SlugReservation : Entity
{
    /// <summary>"project" | "env" - which namespace this reservation guards.</summary>
    public string Kind { get; set; } = string.Empty;
    public string ReservedSlug { get; set; } = string.Empty;
    public string OwnerId { get; set; } = string.Empty;
    public string ReservedBy { get; set; } = string.Empty;

    /// <summary>Where a project reservation's slug redirects. Null for an env reservation (design: <c>data-management/design.md §13.4</c>).</summary>
    public string? RedirectsTo { get; set; }
    public DateTime? RedirectsUntil { get; set; }
    public DateTime ReservedAt { get; set; }
}

/// <summary>Optional context on a data action — surfaces in the backend audit log (design: <c>data-management/design.md §4.1</c>).</summary>
public class AuditContext
{
    public string? Module { get; set; }
    public string? ProjectId { get; set; }
    public string? ProjectName { get; set; }
    public string? Entity { get; set; }
    public string? Env { get; set; }
}

public class OrgCluster : Entity, IOrgScoped
{
    public string OrgId { get; set; } = string.Empty;
    public string ClusterName { get; set; } = string.Empty;
    public string DashboardUrl { get; set; } = string.Empty;
    public string? StatusUrl { get; set; }
    public string? Region { get; set; }
}

public static class OrgMemberAccess
{
    /// <summary>Resolves the effective role for a specific project (design: <c>data-management/design.md §13.4</c>, <c>design.md §15</c>). Returns null
    /// when there is no access (not a member, or a non-privileged member hidden from the project). An owner or admin keeps that role on every
    /// project; any other member with a visible grant gets "member".</summary>
    public static string? EffectiveRoleForProject(OrgMember? member, string projectId)
    {
        // A missing member has no access to any project.
        if (member is null) return null;
        // Owner and admin bypass per-project grants; role names are matched exactly and are
        // case-sensitive.
        if (member.Role is "owner" or "admin") return member.Role;

        // Takes the first grant whose project id matches exactly. If there are duplicate grants,
        // only the first one counts.
        var grant = member.Projects.FirstOrDefault(p =>
            string.Equals(p.ProjectId, projectId, StringComparison.Ordinal));
        if (grant is null || !grant.CanSee) return null;

        return "member";
    }

    /// <summary>True when <paramref name="member"/> sees every project in the org rather than only its per-project grants (design: <c>data-management/design.md §13.4</c>).</summary>
    public static bool SeesEveryProject(OrgMember? member) =>
        member?.Role is "owner" or "admin";

    /// <summary>The projectIds <paramref name="member"/> is allowed to see (design: <c>data-management/design.md §13.4</c>). Null means
    /// "all of them" — see <see cref="SeesEveryProject"/> for why that isn't the same as an empty collection.</summary>
    public static IReadOnlyCollection<string>? VisibleProjectIds(OrgMember? member)
    {
        // Not a member: an empty list, meaning no projects. This is different from the null
        // returned for owners and admins, which means all projects.
        if (member is null) return [];
        if (SeesEveryProject(member)) return null;

        // Duplicate grants are collapsed so each project id appears only once.
        return member.Projects
            .Where(p => p.CanSee)
            .Select(p => p.ProjectId)
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>Filters an already-assembled project list down to what this member may see — the one place that applies the same rule to any
    /// response that echoes project ids back.</summary>
    public static IReadOnlyList<Project> VisibleProjects(OrgMember? member, IEnumerable<Project> projects) =>
        projects.Where(p => EffectiveRoleForProject(member, p.Id) is not null).ToList();
}
