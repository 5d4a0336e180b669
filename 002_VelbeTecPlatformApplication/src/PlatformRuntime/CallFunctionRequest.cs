namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>
/// A8 — request shape for <see cref="IFunctionCallSeam.CallFunctionAsync"/> (FnCall_v1.1 §3.2 request). Wire
/// names are snake_case on the wire; the in-process DTO uses C# casing.
/// </summary>
/// <param name="TargetSlug">Callee slug (e.g. <c>VELBETEC/EmailSvc</c>).</param>
/// <param name="Body">JSON-serialisable request body (the invoking Function's <c>in</c>).</param>
/// <param name="CallerFunctionId">Injected by the runtime on the direct path.</param>
/// <param name="TargetVersion">Optional pin (<c>&lt;semver&gt;</c>); omitted = channel default.</param>
public sealed record CallFunctionRequest(
    string TargetSlug,
    object? Body,
    string? CallerFunctionId = null,
    string? TargetVersion = null);
