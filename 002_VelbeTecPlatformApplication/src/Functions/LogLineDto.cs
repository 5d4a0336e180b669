namespace VelbeTec.Platform.Application.Functions;

/// <summary>
/// One log/console line: the function's own output plus VelbeTec's platform/lifecycle lines
/// (start, init, invoke, dispose). One shape for file tails, Loki responses and any future
/// sink, so the console and API agree.
/// </summary>
/// <param name="Data">Full structured payload as a JSON <i>string</i>; the client parses it
/// lazily, only when a row is opened. Null for plain text lines.</param>
/// <param name="Region">Stamped by the API aggregators so a cross-cluster merge stays
/// attributable; null on single-cluster reads.</param>
public sealed record LogLineDto(
    string Ts, string Level, string Replica, string Msg, string TraceId,
    string? Data = null, string? Region = null);
