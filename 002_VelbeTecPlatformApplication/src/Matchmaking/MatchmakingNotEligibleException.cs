namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Raised when a module-owned matchmaking entry point is invoked for a function
/// that has not declared capability <c>matchmaking</c> — server code invoked for a
/// function that did not ask for it (invariant 4's per-function binding).
/// </summary>
public sealed class MatchmakingNotEligibleException(string functionSlug)
    : Exception($"matchmaking not enabled for function {functionSlug}")
{
    /// <summary>
    /// Kept apart from the message so a handler can report the refused function without parsing
    /// text.
    /// </summary>
    public string FunctionSlug { get; } = functionSlug;
}
