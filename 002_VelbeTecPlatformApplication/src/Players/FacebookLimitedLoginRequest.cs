namespace VelbeTec.Platform.Application.Players;

/// <summary>Native limited-login inputs for <c>POST /players/facebook/native-verify</c> (Instant Games).</summary>
public sealed record FacebookLimitedLoginRequest(string AuthenticationToken, string? Nonce);
