/*
 * Groups a player id with access and refresh tokens, their two separate integer lifetimes, and the
 * issue time.
 */
namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerTokenBundle(string   PlayerId,
                                       string   AccessToken,
                                       string   RefreshToken,
                                       int      ExpiresIn,
                                       DateTime IssuedAt,
                                       int      RefreshExpiresIn);
