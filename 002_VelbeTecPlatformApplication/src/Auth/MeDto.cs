namespace VelbeTec.Platform.Application.Auth;

/// <summary>Active org/project resolved from a JWT's platform.org_slug/project_slug claims.</summary>
public sealed record MeDto(
    string OrgSlug,
    string OrgName,
    string ProjectSlug,
    string ProjectName);
