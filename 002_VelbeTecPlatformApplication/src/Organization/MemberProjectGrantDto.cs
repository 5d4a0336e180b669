/*
 * Immutable record pairing a project's id and slug with a visibility flag.
 */
namespace VelbeTec.Platform.Application.Organization;

public sealed record MemberProjectGrantDto(string ProjectId, string ProjectSlug, bool CanSee);
