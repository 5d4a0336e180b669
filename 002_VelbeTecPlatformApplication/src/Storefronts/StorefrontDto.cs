/*
 * Describes a storefront as returned to callers, with serialization via System.Text.Json, where
 * the 30-day stats appear under the JSON name stats_30d.
 */
using System.Text.Json.Serialization;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Storefronts;

/// <summary>
/// DeletedAt and DeletePurgeAt are nullable, so a storefront without deletion data can leave both
/// empty.
/// </summary>
public sealed record StorefrontDto(
    string Id,
    string Name,
    string Description,
    string Status,
    IReadOnlyList<StorefrontItemDto> Items,
    AudienceDto Audience,
    ScheduleDto Schedule,
    [property: JsonPropertyName("stats_30d")] StorefrontStats30dDto Stats30d,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    DateTime? DeletedAt,
    DateTime? DeletePurgeAt,
    PendingStateDto Pending);
