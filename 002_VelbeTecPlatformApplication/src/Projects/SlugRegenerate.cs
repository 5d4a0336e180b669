using System.Security.Cryptography;
using System.Text.Json;

namespace VelbeTec.Platform.Application.Projects;

/// <summary>
/// Operator input for <see cref="AgentProjectService.RegenerateSlugAsync"/>.
/// </summary>
/// <param name="Confirmation">Must equal the project's current slug exactly (case-sensitive compare after trim).</param>
/// <param name="RedirectWindowDays">Days the prior slug continues returning a 301, or <c>null</c> for <see cref="SlugRegenerationOptions.WindowDaysDefault"/>. Must lie in [WindowDaysMin, WindowDaysMax].</param>
public sealed record SlugRegenerateRequest(string Confirmation, int? RedirectWindowDays);

/// <summary>
/// Result of a successful slug regeneration. Carries enough state for the API to render audit info,
/// compute an operator-facing redirect URL, and address downstream caches by their affected surface.
/// </summary>
/// <param name="OldSlug">The pre-regeneration slug; recorded in the redirect table.</param>
/// <param name="NewSlug">The freshly generated slug now stored on the project.</param>
/// <param name="RedirectUntil">UTC instant the redirect window closes. <c>null</c> only if the operator could not honor a window (currently always set).</param>
/// <param name="ForcedRefreshRequired">When true, gateway/catalog/preview caches keyed by the project MUST be invalidated.</param>
/// <param name="AffectedSurfaces">Cache surface tags that the caller (or a follow-up cache-invalidation hook) should drop.</param>
public sealed record SlugRegenerateResult(
    string OldSlug,
    string NewSlug,
    DateTimeOffset? RedirectUntil,
    bool ForcedRefreshRequired,
    IReadOnlyList<string> AffectedSurfaces);
