namespace VelbeTec.Platform.Application.Functions;

/// <summary>Filter for listing logs. Level/time/cursor/limit mirror the console samples;
/// Q does a contains match against msg, TraceId filters to a specific trace.</summary>
public sealed record LogsFilter(
    string? Level,
    DateTime? From,
    DateTime? To,
    string? Q,
    string? TraceId,
    string? Cursor,
    int Limit = 200);
