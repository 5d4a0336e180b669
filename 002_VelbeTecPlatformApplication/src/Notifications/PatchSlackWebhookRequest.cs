using System.Text.Json;

namespace VelbeTec.Platform.Application.Notifications;

/// <summary>
/// Request body for patching a Slack webhook sink. Url and DisabledNote are JSON elements so that an absent property can be told apart from an explicit null.
/// </summary>
public sealed class PatchSlackWebhookRequest
{
    /// <summary>
    /// Plain nullable string: an absent Name and an explicit JSON null both arrive as null.
    /// </summary>
    public string? Name { get; init; }

    /// <summary>Unset (property absent) leaves the stored url as it is; otherwise carries the new value or JSON null.</summary>
    public JsonElement Url { get; init; }

    public bool? Enabled { get; init; }

    /// <summary>Unset leaves the stored note as it is; otherwise carries the new value or JSON null.</summary>
    public JsonElement DisabledNote { get; init; }
}
