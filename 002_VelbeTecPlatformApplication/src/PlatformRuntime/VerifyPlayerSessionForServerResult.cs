namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>Whether the supplied player session/token pair is valid for server→player actions.</summary>
public sealed record VerifyPlayerSessionForServerResult(bool Valid, string? Reason);
