namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>
/// One Cloud Run revision's readiness state.
/// </summary>
/// <param name="Revision">Cloud Run revision identifier.</param>
/// <param name="Ready">True when the revision reports Ready.</param>
public sealed record CloudRunRevisionState(
    string Revision,
    bool Ready);
