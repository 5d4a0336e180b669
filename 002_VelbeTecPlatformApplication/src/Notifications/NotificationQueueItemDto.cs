/*
 * Read shape of one queued notification with its delivery status and attempts; a JsonElement
 * Payload serializes as nested JSON, not a string.
 */
using System.Text.Json;

namespace VelbeTec.Platform.Application.Notifications;

public sealed record NotificationQueueItemDto(
    string Id,
    string ProjectId,
    string Env,
    string PayloadKind,
    string Producer,
    JsonElement Payload,
    string Status,
    int Attempts,
    string? LastError,
    DateTime CreatedAt,
    DateTime UpdatedAt);
