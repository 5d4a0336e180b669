using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Functions;

/// <summary>Filter for listing invocations. Matches the console playground's URL surface
/// (status / from / to / trigger / cursor / limit) plus region and replica scoping.</summary>
public sealed record InvocationsFilter(
    string? FunctionId,
    string? ReplicaId,
    string? Region,
    string? Status,
    DateTime? From,
    DateTime? To,
    string? TriggerType,
    string? Cursor,
    int Limit = PageLimit.Default);
