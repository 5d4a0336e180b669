/*
 * Enumerates the reasons an authority operation is rejected: epoch, revision, retry-session,
 * payload, capacity, access, lookup and scope failures.
 */
namespace VelbeTec.Platform.Application.StateAuthority;

public enum AuthorityRejection
{
    EpochMismatch,
    RevisionConflict,
    RetrySessionExpired,
    RetrySessionInvalid,
    PayloadMismatch,
    Capacity,
    BaseUnavailable,
    Validation,
    AccessDenied,
    NotFound,
    Unavailable,
    UnsupportedOperation,
    AlreadyExists,
    ScopeViolation,
}
