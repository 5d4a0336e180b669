/*
 * Defines the inputs for creating and partially updating a storefront: creation supplies every
 * field, while a patch supplies only the fields to change.
 */
using System.ComponentModel;

namespace VelbeTec.Platform.Application.Storefronts;

/// <summary>
/// All five members are required positional parameters with no defaults, unlike the patch record.
/// </summary>
public sealed record StorefrontCreateRequest(
    string Name,
    string Description,
    IReadOnlyList<StorefrontItemDto> Items,
    AudienceDto Audience,
    ScheduleDto Schedule);

/// <summary>
/// Every member defaults to null, so a caller can send any subset of fields, and the Description
/// attributes carry each field's replace-or-omit meaning as metadata.
/// </summary>
public sealed record StorefrontPatchRequest(
    [property: Description("New name; omit to leave unchanged.")]
    string? Name = null,

    [property: Description("New description; omit to leave unchanged.")]
    string? Description = null,

    [property: Description("Full item list; when provided it REPLACES all items (pass [] to clear). Omit to leave unchanged.")]
    IReadOnlyList<StorefrontItemDto>? Items = null,

    [property: Description("Full audience object; when provided it REPLACES the current audience. Omit to leave unchanged.")]
    AudienceDto? Audience = null,

    [property: Description("Full schedule object; when provided it REPLACES the current schedule. Omit to leave unchanged.")]
    ScheduleDto? Schedule = null);
