namespace VelbeTec.Platform.Application.Notifications;

/// <summary>
/// Request body for creating a Slack webhook sink.
/// </summary>
/// <param name="Name">Required display name.</param>
/// <param name="Url">Required; the pasted Slack incoming-webhook URL.</param>
/// <param name="Enabled">Optional enabled flag.</param>
public sealed record CreateSlackWebhookRequest(string Name, string Url, bool? Enabled);
