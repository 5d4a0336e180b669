using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Notifications;

/// <summary>
/// A Slack incoming-webhook notification sink.
///
/// The target URL is a credential-shaped secret: only UrlMasked ever leaves the application layer; the full URL is accepted on create/patch and never echoed back.
/// </summary>
/// <param name="Id">The path token addressing this sink.</param>
/// <param name="ProjectId">Owning project.</param>
/// <param name="Env">Owning project-environment.</param>
/// <param name="Name">Display name of the sink.</param>
/// <param name="Enabled">Whether the sink receives notifications.</param>
/// <param name="UrlMasked">The masked form of the stored webhook URL.</param>
/// <param name="DisabledAt">Present only while disabled.</param>
/// <param name="DisabledBy">The user who disabled the sink; null when nobody has disabled it.</param>
/// <param name="DisabledNote">Optional note recorded on disable.</param>
/// <param name="CreatedAt">Audit time.</param>
/// <param name="UpdatedAt">Audit time.</param>
public sealed record SlackWebhookDto(
    string Id,
    string ProjectId,
    string Env,
    string Name,
    bool Enabled,
    string UrlMasked,
    DateTime? DisabledAt,
    UserRefDto? DisabledBy,
    string? DisabledNote,
    DateTime CreatedAt,
    DateTime UpdatedAt);
