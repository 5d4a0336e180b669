/*
 * Immutable record pairing a kind string with a display name and an emoji string.
 */
namespace VelbeTec.Platform.Application.Analytics;

public sealed record ForwarderKindDto(string Kind, string Name, string Emoji);
