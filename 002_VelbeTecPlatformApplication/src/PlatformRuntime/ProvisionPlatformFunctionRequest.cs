/*
 * Input for provisioning a function, where every string is required except Id, which defaults to
 * null.
 */
namespace VelbeTec.Platform.Application.PlatformRuntime;

public sealed record ProvisionPlatformFunctionRequest(
    string Name,
    string Slug,
    string Kind,
    string Language,
    string RuntimeUrl,
    string Description,
    string? Id = null);
