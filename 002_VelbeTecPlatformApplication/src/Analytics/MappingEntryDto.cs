/*
 * Immutable pair of a source string and a destination string for one mapping entry.
 */
namespace VelbeTec.Platform.Application.Analytics;

public sealed record MappingEntryDto(string Src, string Dst);
