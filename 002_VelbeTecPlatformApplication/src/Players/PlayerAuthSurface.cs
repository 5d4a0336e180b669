/*
 * Carry player sign-in outcomes: either session tokens or a conflict body, the token bundle
 * itself, and device bans paired with the ids newly lifted.
 */
using VelbeTec.Platform.Domain.Players;
namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerAuthResult(PlayerSessionTokens? Tokens, PlayerAuthConflictBody? Conflict)
{
    public static PlayerAuthResult Ok(PlayerSessionTokens tokens) => new(tokens, null);
    public static PlayerAuthResult ConflictWith(PlayerAuthConflictBody conflict) => new(null, conflict);
    /// <summary>
    /// Ok leaves Conflict null, so this is false with Tokens set; ConflictWith makes it true with
    /// Tokens null.
    /// </summary>
    public bool IsConflict => Conflict is not null;
}

public sealed record PlayerSessionTokens(string PlayerId, string AccessToken, string RefreshToken, DateTime ExpiresAt, DateTime RefreshExpiresAt);
public sealed record DeviceBanLiftResult(IReadOnlyList<DeviceBan> Bans, IReadOnlyCollection<string> NewlyLiftedIds);
