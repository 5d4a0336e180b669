namespace VelbeTec.Platform.Application.Notifications;

/// <summary>
/// The outcome of the manual Test action on a Slack webhook sink.
/// </summary>
/// <param name="Ok">True when the host gave a successful answer.</param>
/// <param name="LatencyMs">Wall-clock time the relay took.</param>
/// <param name="VendorStatus">The status code received; null when nothing came back at all.</param>
/// <param name="VendorResponseExcerpt">A short excerpt of the host's response body; null when unreadable.</param>
/// <param name="Error">Present only when the test did not succeed.</param>
public sealed record SlackWebhookTestResultDto(
    bool Ok,
    long LatencyMs,
    int? VendorStatus,
    string? VendorResponseExcerpt,
    string? Error);
