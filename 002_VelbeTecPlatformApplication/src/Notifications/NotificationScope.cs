/*
 * Bundles a project id and an environment name into one immutable value.
 */
namespace VelbeTec.Platform.Application.Notifications;

/// <summary>
/// Being a record, two scopes with equal strings compare equal.
/// </summary>
public sealed record NotificationScope(string ProjectId, string Env);
