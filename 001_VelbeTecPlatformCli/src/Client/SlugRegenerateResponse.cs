/*
 * Result of a slug regeneration: the old and new slug, an optional redirect end time, whether a
 * forced refresh is required, and the affected surfaces.
 */
namespace VelbeTec.Platform.Cli.Client;

using System.Text.Json.Serialization;

public sealed record SlugRegenerateResponse(
    [property: JsonPropertyName("old_slug")] string OldSlug,
    [property: JsonPropertyName("new_slug")] string NewSlug,
    [property: JsonPropertyName("redirect_until")] DateTime? RedirectUntil,
    [property: JsonPropertyName("forced_refresh_required")] bool ForcedRefreshRequired,
    [property: JsonPropertyName("affected_surfaces")] string[] AffectedSurfaces);
