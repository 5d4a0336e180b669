using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Notifications;

/// <summary>A configured Slack incoming-webhook route for one project+env (NP3.27/
/// NP3.31-3.33). Env holds prod|dev (NP3.36 — reads accept, API normalizes).
/// The full URL lives in Google Secret Manager; Mongo holds only the SecretRef
/// and a redacted preview. <see cref="DisabledAt"/>/<see cref="DisabledBy"/>/
/// <see cref="DisabledNote"/> keep a hard-failed route recoverable on one page
/// without exposing or retyping the URL.</summary>
public class SlackWebhook : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Enabled and the Disabled* fields are independent. Re-enabling does not by itself clear the
    /// disable audit fields.
    /// </summary>
    public bool Enabled { get; set; } = true;
    /// <summary>
    /// SecretRef is what resolves the real URL. UrlMasked is for display only and cannot be used to
    /// post.
    /// </summary>
    public string SecretRef { get; set; } = string.Empty;
    public string UrlMasked { get; set; } = string.Empty;
    public DateTime? DisabledAt { get; set; }
    public string? DisabledBy { get; set; }
    public string? DisabledNote { get; set; }
}
