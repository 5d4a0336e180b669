namespace VelbeTec.Platform.Application.Health;

/// <summary>The live, point-in-time model the dashboard polls (ADR-024/-025).</summary>
/// <param name="GeneratedAt">Server-side UTC time the model was assembled.</param>
/// <param name="Overall">Single worst-dependency color: <c>green</c> | <c>yellow</c> | <c>red</c>.</param>
/// <param name="Items">One fixed-order row per dependency.</param>
public sealed record HealthCurrentModel(
    DateTime GeneratedAt,
    string Overall,
    IReadOnlyList<HealthCurrentItemModel> Items);

/// <summary>One dependency's fixed-order row in the dashboard's Current section (ADR-025).</summary>
/// <param name="Pop">Heartbeat / probe pop.</param>
/// <param name="System">Dependency class/system key.</param>
/// <param name="CurrentStatus">green | yellow | red | stale | missing.</param>
/// <param name="LastStatus">Last concrete observed probe status, or <c>none</c>.</param>
/// <param name="LastSignal">Signal type that produced the last probe.</param>
/// <param name="LastProbeAt">When the last probe ran.</param>
/// <param name="SecondsSinceProbe">Age of the last probe in whole seconds.</param>
/// <param name="LastOutcome">Probe outcome when present (e.g. timeout, unreachable, http_200).</param>
public sealed record HealthCurrentItemModel(
    string Pop,
    string System,
    string CurrentStatus,
    string LastStatus,
    string LastSignal,
    DateTime LastProbeAt,
    int SecondsSinceProbe,
    string? LastOutcome = null);
