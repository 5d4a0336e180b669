namespace VelbeTec.Platform.Application.Projects;

/// <summary>
/// Ответ на POST /projects:create — creator-only JWT.
/// </summary>
public sealed record ProjectCreateResponseDto(
    ProjectDto Project,
    string AccessToken,
    int ExpiresIn,
    string TokenType = "Bearer");
