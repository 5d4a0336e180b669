using System;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.ApiKeys;

/// <summary>
/// Filter shape for listing API key activity: optional key, verb and time
/// range, a paging cursor and a page size.
/// </summary>
public sealed record ApiKeyActivityFilter(
    string? KeyId,
    string? Verb,
    DateTime? Since,
    DateTime? Until,
    string? Cursor,
    int Limit = PageLimit.Default);
