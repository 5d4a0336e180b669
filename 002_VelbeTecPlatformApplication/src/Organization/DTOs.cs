namespace VelbeTec.Platform.Application.Organization;

/// <summary>One staged ownership transfer.</summary>
public sealed record OwnershipTransferDto(
    string Id, string FromMemberId, string ToMemberId, string Status, DateTime CreatedAt, DateTime? SettledAt);

/// <summary>One entry in the caller's own organization membership list.</summary>
public sealed record MyOrganizationDto(
    string OrgId, string Slug, string Name, string MembershipStatus, bool Active,
    string? InvitationId, string? InvitedBy, DateTime? InvitedAt);

/// <summary>
/// Memberships come wrapped under a single Data property rather than as a bare list.
/// </summary>
public sealed record MyOrganizationListDto(IReadOnlyList<MyOrganizationDto> Data);

/// <summary>One registered backend cluster for an organization.</summary>
public sealed record OrgClusterDto(
    string Id, string OrgId, string ClusterName, string DashboardUrl, string StatusUrl,
    string? Region, DateTime CreatedAt, DateTime UpdatedAt);

/// <summary>
/// Registered clusters are wrapped under Data the same way as the membership list.
/// </summary>
public sealed record OrgClusterListDto(IReadOnlyList<OrgClusterDto> Data);

/// <summary>
/// The result of resolving an organization's cluster: a kind, and the cluster's dashboard URL and name when
/// one is registered.
/// </summary>
public sealed record OrgClusterResolutionDto(string Kind, string? DashboardUrl, string? ClusterName);
