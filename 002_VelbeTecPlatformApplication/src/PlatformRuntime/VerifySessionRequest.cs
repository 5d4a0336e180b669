namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>
/// Runtime-facing DTO for <see cref="ISessionSeam.VerifySessionAsync"/> (amendment A1).
/// <paramref name="FunctionId"/> is the compiler-injected invocation-origin identity (§7.3).
/// </summary>
public sealed record VerifySessionRequest(string PlayerId, string Token, string FunctionId);
