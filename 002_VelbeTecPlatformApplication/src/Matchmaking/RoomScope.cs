namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>Identity of a matchmaking scope for the lifecycle engine and every seam below: project id,
/// environment, deployed function slug, and the launch lifecycle row id plus boot revision (RFC-7319
/// integer) that own the pool. The pair is the
/// generation lock identity (DESIGN.md §16.2.1 <i>Admission counts</i>) — the slug is NOT; a successor
/// row claims a fresh id while the old one still holds the slug's lock. Replaces the
/// per-instance's old <c>AutomatchKeyOf</c>-tuple key that a decommissioned provider spawned.</summary>
public readonly record struct RoomScope(
    string ProjectId,
    string Env,
    string FunctionSlug,
    string ConfigId,
    long ConfigRevision);
