/*
 * Shapes for reading, creating and patching a notification rule; Enabled is nullable in both
 * requests, so a caller may leave it out.
 */
namespace VelbeTec.Platform.Application.Notifications;

public sealed record NotificationRuleDto(
    string Id,
    string WebhookId,
    string PayloadKind,
    bool Enabled,
    DateTime CreatedAt,
    DateTime UpdatedAt);

public sealed record NotificationRuleCreateRequest(
    string PayloadKind,
    bool? Enabled);

public sealed record NotificationRulePatchRequest(bool? Enabled);
