namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>A1 — outcome of <see cref="ISessionSeam.VerifySessionAsync"/>.</summary>
/// <param name="Valid">True iff the token maps to an active, unexpired session.</param>
/// <param name="DisplayName">Player display name (null when not valid).</param>
public sealed record VerifySessionResponse(bool Valid, string? DisplayName);
