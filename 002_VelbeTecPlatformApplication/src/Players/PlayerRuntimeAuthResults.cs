/*
 * Request and response shapes for runtime player sign-in and token refresh; each response pairs an
 * absolute ExpiresAt with an integer RefreshExpiresIn.
 */
namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerRuntimeSignInResponse(
    string PlayerId,
    string AccessToken,
    string RefreshToken,
    DateTime ExpiresAt,
    bool IsNew,
    int RefreshExpiresIn);

public sealed record PlayerRefreshRequest(string RefreshToken);

public sealed record PlayerRefreshResponse(
    string AccessToken,
    string RefreshToken,
    DateTime ExpiresAt,
    int RefreshExpiresIn);
