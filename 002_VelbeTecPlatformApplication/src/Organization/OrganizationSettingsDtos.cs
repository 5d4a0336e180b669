/*
 * Plain data records for organization members: a member with per-project grants, a page of members
 * with a continuation cursor, and requests to invite a member by email, change a member's role and
 * access, or transfer ownership to another member.
 */
using System.Collections.Generic;

namespace VelbeTec.Platform.Application.Organization;

/// <summary>
/// Record equality compares the Projects list by reference, not by its items.
/// </summary>
public sealed record MemberDto(
    string Id,
    string UserId,
    string? Email,
    string? ScreenName,
    string Status,
    string Role,
    bool CanCreateProjects,
    IReadOnlyList<MemberProjectGrantDto> Projects,
    string? InvitedBy,
    System.DateTime CreatedAt,
    System.DateTime? JoinedAt,
    System.DateTime? LastActiveAt);

public sealed record MemberListDto(
    IReadOnlyList<MemberDto> Data,
    string? NextCursor);

public sealed record InviteMemberRequest(string Email);

public sealed record MemberProjectGrantUpdateDto(
    string ProjectSlug,
    bool CanSee);

public sealed record MemberAccessUpdateRequest(
    string? Role,
    bool? CanCreateProjects,
    IReadOnlyList<MemberProjectGrantUpdateDto>? Projects);

public sealed record TransferOwnershipRequest(string ToMemberId);
