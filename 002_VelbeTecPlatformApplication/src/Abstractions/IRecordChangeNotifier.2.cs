namespace VelbeTec.Platform.Application.Abstractions;

public interface IRecordChangeNotifier
{
    /// <summary>
    /// ct has a default, so callers may omit it.
    /// </summary>
    Task RecordChangedAsync(RecordChangeEvent e, CancellationToken ct = default);
}
