/*
 * Wraps a single refresh token string for a player sign-out request.
 */
namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerSignOutRequest(string RefreshToken);
