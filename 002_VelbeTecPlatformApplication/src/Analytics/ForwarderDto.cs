using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Analytics;

/// <summary>
/// Potok peredači v realizacii /api/v1/analytics/forwarders (CONTRACTS.md §2.3).
/// Imena polej — snake_case (JSON).
/// </summary>
/// <param name="Id">id potoka.</param>
/// <param name="Kind">Tip peredači: s2s-http, nssp, claw, file.</param>
/// <param name="Name">Otobražaemoe imja.</param>
/// <param name="Env">Okruženie: prod, staging, dev.</param>
/// <param name="Status">Status: active, paused, degraded, configuring.</param>
/// <param name="Enabled">Vključen li potok.</param>
/// <param name="Endpoint">Adres naznačenija.</param>
/// <param name="Region">Region naznačenija.</param>
/// <param name="AuthSecretRef">Ssylka na sekret, ne sam sekret (INVARIANTS.md I-4).</param>
/// <param name="Rules">Pravila peredači.</param>
/// <param name="BatchSize">Razmer paketa.</param>
/// <param name="BatchWaitMs">Vremja ožidanija paketa, ms.</param>
/// <param name="Sampling">Dolja sobytij, peredavaemyh fakticheski (0..1).</param>
/// <param name="Retry">Politika povtornyh popytok.</param>
/// <param name="Metrics24h">Metriki za 24 časa.</param>
/// <param name="DisabledAt">Vremja otključenija (UTC), libo null.</param>
/// <param name="DisabledBy">Kem otključen, libo null.</param>
/// <param name="DisabledNote">Pričina otključenija, libo null.</param>
/// <param name="CreatedAt">Sozdan (UTC).</param>
/// <param name="UpdatedAt">Izmenen (UTC).</param>
public sealed record ForwarderDto(
    string Id,
    string Kind,
    string Name,
    string Env,
    string Status,
    bool Enabled,
    string Endpoint,
    string Region,
    string AuthSecretRef,
    IReadOnlyList<ForwarderRuleDto> Rules,
    int BatchSize,
    int BatchWaitMs,
    double Sampling,
    RetrySpecDto Retry,
    [property: JsonPropertyName("metrics_24h")] ForwarderMetricsDto Metrics24h,
    DateTime? DisabledAt,
    UserRefDto? DisabledBy,
    string? DisabledNote,
    DateTime CreatedAt,
    DateTime UpdatedAt);
