using VelbeTec.Platform.Application.Common;
namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>Which audiences may READ a record.</summary>
public sealed record RecordReadAuthority(bool Client, bool Server, bool Backend)
{
    /// <summary>True when the given audience may read the record; any other
    /// subject is allowed.</summary>
    public bool Allows(AclSubject subject) => subject switch
    {
        AclSubject.Client => Client,
        AclSubject.Server => Server,
        AclSubject.Backend => Backend,
        _ => true,
    };
}

/// <summary>
/// Receives a notification for every catalog-record write.
/// </summary>
public interface IRecordChangeNotifier
{
    /// <summary>
    /// ct has a default, so callers may omit it.
    /// </summary>
    Task RecordChangedAsync(RecordChangeEvent e, CancellationToken ct = default);
}

/// <summary>No-op notifier — for hosts (tests, tooling) with no transports to fan out on.</summary>
public sealed class NoopRecordChangeNotifier : IRecordChangeNotifier
{
    /// <summary>
    /// The class holds no state, so one shared instance serves every caller.
    /// </summary>
    public static readonly NoopRecordChangeNotifier Instance = new();
    /// <summary>
    /// Ignores both the event and the token and completes synchronously; cancellation is never
    /// observed here.
    /// </summary>
    public Task RecordChangedAsync(RecordChangeEvent e, CancellationToken ct = default) => Task.CompletedTask;
}
