namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>
/// Describes the upstream target the runtime should call to invoke a
/// function: the resolved URL, request body and correlation context.
/// </summary>
/// <param name="FunctionId">Stable function registry identifier.</param>
/// <param name="Slug">Function slug.</param>
/// <param name="RuntimeUrl">Resolved base URL of the function runtime.</param>
/// <param name="ProjectId">Project identity for the target function.</param>
/// <param name="Env">Deployment environment for the target.</param>
/// <param name="BodyJson">JSON‑serialized request body, or <c>null</c> when empty.</param>
/// <param name="Version">Requested version, or <c>null</c> when the caller pinned none.</param>
/// <param name="CallerSlug">Caller slug, when known.</param>
public sealed record FunctionCallTarget(
    string FunctionId,
    string Slug,
    string RuntimeUrl,
    string ProjectId,
    string Env,
    string? BodyJson,
    string? Version,
    string? CallerSlug);

/// <summary>
/// Result of a successful or failed function call. Captures the upstream status
/// code so the caller can distinguish a clean response from a downstream error.
/// </summary>
/// <param name="Status">HTTP status code returned by the function process.</param>
/// <param name="ContentType">Response content type, when the function returned a typed payload.</param>
/// <param name="Body">Response payload bytes; caller decodes based on <see cref="ContentType"/>.</param>
public sealed record FunctionCallResult(
    int Status,
    string? ContentType,
    byte[]? Body);
