/*
 * Carries a storefront schedule: mode, optional start and end instants, and timezone.
 */
using System.ComponentModel;

namespace VelbeTec.Platform.Application.Storefronts;

/// <summary>
/// property: places each Description on the generated property, not the constructor parameter.
/// </summary>
public sealed record ScheduleDto(
    [property: Description("Schedule mode (e.g. 'always_on' | 'scheduled').")] string Mode,
    [property: Description("UTC start instant for a scheduled storefront; null for always-on.")] DateTime? StartAt,
    [property: Description("UTC end instant; null for no end.")] DateTime? EndAt,
    [property: Description("IANA timezone the schedule is expressed in (e.g. 'UTC').")] string Timezone);
