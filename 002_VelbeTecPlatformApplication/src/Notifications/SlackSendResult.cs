namespace VelbeTec.Platform.Application.Notifications;

/// <summary>
/// Result of one `slack.send`. `VendorStatus` is the HTTP status Slack
/// accepted with when reachable (200 success; 400/404/410 terminal;
/// 429/5xx transient); `null` when no HTTP exchange happened (hooks.slack.com
/// unreachable). `Ok` is true only for HTTP 200. This is the DELIVERER
/// telemetry; dispatcher rule-evaluation outcomes live in DispatcherProgress.
/// </summary>
public sealed record SlackSendResult(
    bool Ok,
    int? VendorStatus,
    long LatencyMs,
    string? Error,
    string? VendorResponseExcerpt);
