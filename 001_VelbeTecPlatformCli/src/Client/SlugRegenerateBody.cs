/*
 * Request body for slug regeneration, carrying a confirmation string and an optional redirect
 * window in days.
 */
namespace VelbeTec.Platform.Cli.Client;

using System.Text.Json.Serialization;

public sealed record SlugRegenerateBody(
    [property: JsonPropertyName("confirmation")] string Confirmation,
    [property: JsonPropertyName("redirect_window_days")] int? RedirectWindowDays);
