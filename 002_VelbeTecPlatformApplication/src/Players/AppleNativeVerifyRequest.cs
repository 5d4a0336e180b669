/*
 * Carries an ID token and nonce, with optional first and last names.
 */
namespace VelbeTec.Platform.Application.Players;

public sealed record AppleNativeVerifyRequest(string IdToken, string Nonce, string? FirstName, string? LastName);
