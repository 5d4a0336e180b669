namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>
/// Ambient business key for catalog-record writes: a write puts the written
/// item's (Field, Key) on the call's async context. AsyncLocal-scoped,
/// `using`-disposed; disposing restores the previous value.
/// </summary>
public static class RecordWriteContext
{
    private static readonly AsyncLocal<(string Field, string Key)?> _businessKey = new();

    /// <summary>The scoped business (Field, Key), or null when no scope is active.</summary>
    public static (string Field, string Key)? BusinessKey => _businessKey.Value;

    /// <summary>
    /// Begin is synchronous, so the value it sets stays visible to the caller and to every await
    /// after it until disposed.
    /// </summary>
    public static IDisposable Begin(string field, string key)
    {
        // Capturing the previous key lets a nested scope restore the outer key; disposing scopes
        // out of order leaves the wrong key in place.
        var previous = _businessKey.Value;
        _businessKey.Value = (field, key);
        return new Reset(previous);
    }

    private sealed class Reset(
        (string Field, string Key)? previous) : IDisposable
    {
        public void Dispose() => _businessKey.Value = previous;
    }
}
