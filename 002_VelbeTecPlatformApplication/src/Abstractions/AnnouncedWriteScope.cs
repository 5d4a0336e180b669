namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>
/// Marks a flat data-management mutation as already announced by its typed noun — ADR-0112 D-i1.
/// The console's typed subscription clients (OpenAPI) own flat KV / item / media mutations: they
/// publish the ChangeFeed announce through the generic <c>/events/auth/publish-token</c> proxy.
/// Announcing from the low-level account store as well would double-announce, so — because the
/// store is shared with the machine-token / service function-invocation callers — the invoke API
/// wraps those calls in this scope rather than the store knowing about the console path.
/// </summary>
/// <remarks>Scopes nest (the caller's prior value is restored on <see cref="Begin"/>-dispose), so
/// a future server-owned noun that already announces internally stays a truthful no-op here.</remarks>
public static class AnnouncedWriteScope
{
    /// <summary>
    /// AsyncLocal keeps the flag on this async flow and its child tasks, so concurrent requests
    /// never see each other's scope.
    /// </summary>
    private static readonly AsyncLocal<bool> _announced = new();

    /// <summary>True while an announced-noun scope is active on this async flow.</summary>
    public static bool IsAnnounced => _announced.Value;

    /// <summary>Enter the announced scope; dispose to restore the prior state.</summary>
    public static IDisposable Begin()
    {
        // The prior value is captured so disposing an inner scope inside an outer one leaves the
        // flag true rather than false.
        var previous = _announced.Value;
        _announced.Value = true;
        return new Reset(previous);
    }

    private sealed class Reset : IDisposable
    {
        private readonly bool _previous;

        public Reset(bool previous) => _previous = previous;

        public void Dispose() => _announced.Value = _previous;
    }
}
