/*
 * Value-equal record grouping a state ID with its project, environment and provider.
 */
namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerOAuthClaimTicket(string StateId, string ProjectId, string Env, string Provider);
