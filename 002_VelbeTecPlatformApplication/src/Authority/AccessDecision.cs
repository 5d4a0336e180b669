namespace VelbeTec.Platform.Application.Authority;

/// <summary>
/// The resolved feature-access decision for one (account, app, feature) triple. Returned by the APP
/// <c>GET /v1/accounts/{accountId}/features/{slug}:access</c> endpoint; consumed directly by
/// DevOptions (server-side live resolution) and by SDK §15.27's local check layer after sync.
/// </summary>
/// <param name="Allowed">
/// True when the account has live access to the feature on this app (deciding rule yields <c>allow</c>,
/// or <c>owner_scope_applies</c>).
/// </param>
/// <param name="Basis">
/// The rule that determined the outcome. One of: <c>owner_scope_applies</c>,
/// <c>account_grant_allow</c>, <c>account_grant_deny</c>,
/// <c>package_grant_allow</c>, <c>package_grant_deny</c>, <c>no_live_icl</c>.
/// </param>
/// <param name="ReasonCode">
/// The reason string to return in the transport response (WIRE-PROTOCOL §9.4-shaped). Present only when
/// <paramref name="Allowed"/> is <c>false</c>. One of: <c>FEATURE_UNAVAILABLE_ON_PLATFORM</c>,
/// <c>FEATURE_NOT_GRANTED</c>, <c>FEATURE_EXPIRED</c>.
/// </param>
/// <param name="OwnershipScoped">
/// True when the allow came from the owner's own scope rather than a bought package or account grant.
/// The consumer SHOULD match DevOptions exactly — an owner's friend is different from an owner themselves.
/// </param>
/// <param name="Reason">
/// Freeform diagnostic string for the host surface (DevOptions log line, SDK debug dump). Not exposed
/// to the end user. May be empty or null.
/// </param>
public sealed record AccessDecision(
    bool Allowed,
    string Basis,
    string? ReasonCode,
    bool OwnershipScoped,
    string? Reason = null);
