using System;
using System.Collections.Generic;

namespace VelbeTec.Platform.Application.Analytics;

/// <summary>
/// A single analytics event.
/// </summary>
public sealed record AnalyticsEventSpecDto(
    string Id,
    string EventType,
    string Channel,
    DateTime EventTime,
    DateTime IngestedAt,
    string? Publisher                    = null,
    string? Region                       = null,
    string? VelbetecId                   = null,
    string? SessionId                    = null,
    string? FunctionId                   = null,
    string? DevicePlatform               = null,
    string? AppVersion                   = null,
    string? Sku                          = null,
    string? StorefrontId                 = null,
    string? ItemId                       = null,
    IReadOnlyList<string>? Tags          = null,
    IReadOnlyList<string>? RedactionsApplied = null,
    IReadOnlyDictionary<string, object>? Payload = null);
