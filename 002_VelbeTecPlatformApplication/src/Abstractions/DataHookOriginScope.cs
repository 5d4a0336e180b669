namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>
/// Carries the automation fire's origin trigger id across the ambient async flow, so a data
/// action function that writes through <c>data.*</c> can be attributed back to the trigger
/// that caused the write — the anti-feedback-loop origin tag — without the platform-side half
/// the invoke payload cannot carry.
/// </summary>
/// <remarks>
/// <para>
/// Set only by <c>AutomationFunctionDispatcher</c> for the duration of one fire; the
/// <c>/functions/invoke</c> API boundary sets a fresh, empty scope so the ambient value never
/// leaks across its request task pooling. Flows through awaits and child tasks via
/// <see cref="AsyncLocal{T}"/>, so re-entering the platform HTTP API keeps the tag without a
/// signature change. With no active scope <see cref="TriggerId"/> is <c>null</c> (a plain
/// console / org write) and attribution is skipped entirely.
/// </para>
/// <para>
/// Deliberately a sibling of <see cref="AnnouncedWriteScope"/>, not an extension of it: that
/// one is a <c>bool</c> meaning "the noun already announced" — it gates the dispatcher, seed and
/// studio-stream hook origins on a truthy value — so threading a string through it would
/// enroll those unrelated trigger-emitters in the data hook.
/// </para>
/// </remarks>
public static class DataHookOriginScope
{
    private static readonly AsyncLocal<string?> _triggerId = new();

    /// <summary>The active fire's origin trigger id, or <c>null</c> outside one.</summary>
    public static string? TriggerId => _triggerId.Value;

    /// <summary>Enter the attribution scope; dispose to restore the prior state.</summary>
    public static IDisposable Begin(string? triggerId)
    {
        // The prior id, possibly null, is kept so disposing a nested scope returns to the outer
        // fire's trigger rather than clearing it.
        var previous = _triggerId.Value;
        // An empty id is stored as null, so it reads as "no active fire" and attribution is
        // skipped; Begin(null) likewise opens a fresh empty scope.
        _triggerId.Value = string.IsNullOrEmpty(triggerId) ? null : triggerId;
        return new Reset(previous);
    }

    private sealed class Reset : IDisposable
    {
        private readonly string? _previous;

        public Reset(string? previous) => _previous = previous;

        /// <summary>
        /// Restore rather than clear, so an empty boundary scope opened inside a fire hands the
        /// fire's id back on dispose.
        /// </summary>
        public void Dispose() => _triggerId.Value = _previous;
    }
}
