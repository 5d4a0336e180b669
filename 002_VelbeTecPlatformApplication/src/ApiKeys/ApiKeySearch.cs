namespace VelbeTec.Platform.Application.ApiKeys;

/// <summary>
/// Search request for the API key list: a browse type, a free-text query,
/// a sort key and offset/take paging.
/// </summary>
public sealed record ApiKeySearch(
    string? Type,
    string? Q,
    string? Sort,
    int Offset,
    int Take);
