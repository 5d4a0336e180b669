namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>Command for game-server backend → platform session verification.</summary>
public sealed record VerifyPlayerSessionForServerRequest(string PlayerId, string Token);
