using System;
using System.Collections.Generic;

namespace VelbeTec.Platform.Application.Analytics;

// Admin forwarder DTOs: test result, rule create/update bodies, DLQ batches,
// bulk DLQ actions and retention tiers.

/// <summary>Result of a forwarder test call.</summary>
public sealed record ForwarderTestResultDto(bool Ok, int LatencyMs, string ResponseSnippet, string Error);

/// <summary>Body for creating a forwarder rule.</summary>
public sealed record CreateForwarderRuleRequest(
    string EventType, string DstName, bool Enabled, IReadOnlyList<MappingEntryDto> Mapping);

/// <summary>Body for updating a forwarder rule.</summary>
public sealed record UpdateForwarderRuleRequest(
    string EventType, string DstName, bool? Enabled, IReadOnlyList<MappingEntryDto> Mapping);

/// <summary>Dead-letter queue batch row.</summary>
public sealed record ForwarderDlqBatchDto(string Id, DateTime ParkedAt, int EventCount, string LastError, int RetryCount);

/// <summary>Body for a bulk dead-letter queue action.</summary>
public sealed record BulkForwarderDlqRequest(IReadOnlyList<string> Ids, string Action);

/// <summary>Retention tier row with hot/warm/cold day counts.</summary>
public sealed record RetentionDto(string Tier, int HotDays, int WarmDays, int ColdDays);
