namespace VelbeTec.Platform.Application.Functions;

/// <summary>The read model the data-mutation dispatcher hands to the Runtime Dev plane: everything needed to forward an invocation, already resolved (function-service clean).</summary>
/// <param name="ProjectId">The owning project. Out-of-band data writes arrive authenticated by an sk-, so this is the only way to resolve the function's isolation scope (org/ws) downstream.</param>
/// <param name="TimeoutS">The function's per-invocation timeout; the forwarding timeout is this plus the dispatcher's margin.</param>
public sealed record DataHookTarget(string TriggerId, string FunctionId, string ProjectId, string Env, string Slug, string? RuntimeUrl, string Entity, IReadOnlyList<string> Fields, IReadOnlyList<string> Ops, int TimeoutS);
