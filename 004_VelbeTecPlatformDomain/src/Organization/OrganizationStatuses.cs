/*
 * String constants for organization-related state fields: reasons a copy was skipped, member and
 * ownership-transfer statuses, and the lifecycle states of projects and their environments. They
 * hold no logic, and each value is a lowercase string.
 */
namespace VelbeTec.Platform.Domain.Organization;

public static class CopySkipReasons
{
    public const string NeverDeployed = "never_deployed";
    public const string BuildUnresolvable = "build_unresolvable";
}

public static class OrgMemberStatuses
{
    public const string Pending = "pending";
    public const string Active = "active";
}

public static class OwnershipTransferStatuses
{
    public const string Offered = "offered";
    public const string Accepted = "accepted";
    public const string Declined = "declined";
}

/// <summary>
/// Environment states and project states both include "deactivated" and "error" with the same
/// strings, so a value alone doesn't show which kind of record it belongs to.
/// </summary>
public static class ProjectEnvStates
{
    public const string Creating = "creating";
    public const string Copying = "copying";
    public const string Ready = "ready";
    public const string Deleting = "deleting";
    public const string TearingDown = "tearing_down";
    public const string Deactivated = "deactivated";
    public const string Error = "error";
}

public static class ProjectStates
{
    public const string Active = "active";
    public const string Deactivating = "deactivating";
    public const string Deactivated = "deactivated";
    public const string Purging = "purging";
    public const string Error = "error";
}
