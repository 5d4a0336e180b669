using System;

namespace VelbeTec.Platform.Application.Analytics;

/// <summary>
/// A single dead-letter queue entry.
/// </summary>
public sealed record DlqEntryDto(
    string   Id,
    DateTime ParkedAt,
    int      EventCount,
    string?  LastError,
    int      RetryCount);
