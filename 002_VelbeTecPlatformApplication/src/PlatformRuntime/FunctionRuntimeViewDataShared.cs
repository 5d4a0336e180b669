using System;
using System.Collections.Generic;

namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>Минимальный срез функции для страниц runtime и health dashboard.</summary>
public sealed record ResolvedFunction(
    string FunctionId,
    string ProjectId,
    string Slug,
    string Kind,
    string Language,
    string RuntimeUrl,
    string DeployStatus,
    string Auth,
    bool ExecuteClient = true,
    bool ExecuteServer = true,
    bool ExecuteBackend = true,
    bool SharedRuntime = false);

/// <summary>Сводные метрики функции за последние 24 часа.</summary>
public sealed record FunctionMetrics24hRow(
    int Invocations,
    int Errors,
    double ErrorRate,
    double? P50Ms,
    double? P95Ms,
    double? P99Ms,
    int ColdStarts,
    IReadOnlyList<int> Spark24h);

/// <summary>Агрегированные данные health dashboard за последние 24 часа.</summary>
public sealed record FleetDashboard24h(double? P95LatencyMs);

/// <summary>Сводка латентности invocations.</summary>
public sealed record LatencySummary(double? P50Ms, double? P95Ms, double? P99Ms);

/// <summary>Точка серии латентности.</summary>
public sealed record LatencySeriesPoint(DateTime At, double? P95Ms);
