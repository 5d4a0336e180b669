namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>A14 — outcome of <see cref="IPlatformLogSink.LogAsync"/>.</summary>
/// <param name="Ok">True iff the event was accepted for emission.</param>
public sealed record LogResponse(bool Ok);
