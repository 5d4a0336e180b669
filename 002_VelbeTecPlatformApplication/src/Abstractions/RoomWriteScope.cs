namespace VelbeTec.Platform.Application.Abstractions;

public static class RoomWriteScope
{
    private static readonly AsyncLocal<Marker?> _current = new();

    /// <summary>
    /// Marks the current async flow as a room-service write, optionally with
    /// the originating connection. Disposing clears the mark.
    /// Returns IDisposable; always wrap in a `using`.
    /// </summary>
    public static IDisposable Begin(string? connectionKey = null)
    {
        // Any existing mark is replaced rather than saved; disposing sets null instead of
        // restoring it.
        _current.Value = new Marker(connectionKey);
        return new Reset();
    }

    /// <summary>True when the current async flow is inside a room-service operation.</summary>
    public static bool IsRoomWrite => _current.Value is not null;

    /// <summary>The originating connection, when the room write came from one.</summary>
    public static string? ConnectionKey => _current.Value?.ConnectionKey;

    /// <summary>
    /// A marker object rather than the key itself, so a write with a null connection key still
    /// counts as a room write.
    /// </summary>
    private sealed record Marker(string? ConnectionKey);

    private sealed class Reset : IDisposable
    {
        public void Dispose() => _current.Value = null;
    }
}
