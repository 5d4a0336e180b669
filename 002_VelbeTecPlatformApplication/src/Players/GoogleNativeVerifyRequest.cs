namespace VelbeTec.Platform.Application.Players;

/// <summary>Native ID token for <c>POST /players/google/native-verify</c>.</summary>
public sealed record GoogleNativeVerifyRequest(string IdToken, string? Nonce);
