/*
 * Immutable records carrying data for a connection test with per-check results, and for a sign-in
 * sequence whose start response and callback and claim requests each hold a State string.
 */
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Players;

public sealed record TestConnectionRequest(Dictionary<string, object?>? Fields);

/// <summary>
/// The property attribute makes System.Text.Json use the key "error_code" for ErrorCode; the other
/// properties keep their default names.
/// </summary>
public sealed record TestConnectionCheckDto(string Id, string Status, string Message, [property: JsonPropertyName("error_code")] string? ErrorCode);

public sealed record TestConnectionResultDto(bool Ok, IReadOnlyList<TestConnectionCheckDto> Checks);

public sealed record PlayerOAuthStartRequest(
    string RedirectOrigin,
    string Nonce,
    string? CodeChallenge = null,
    string? CodeChallengeMethod = null,
    string? Completion = null);

public sealed record PlayerOAuthStartResponse(string AuthorizeUrl, string State);

public sealed record PlayerOAuthCallbackRequest(string Code, string State, string? CodeVerifier = null);

public sealed record PlayerOAuthClaimRequest(string State, string CodeVerifier);

public sealed record PlayerBrowserSignInResult(
    string StateId,
    string ProjectId,
    string Env,
    string Provider,
    string PlayerId,
    bool IsNew);
