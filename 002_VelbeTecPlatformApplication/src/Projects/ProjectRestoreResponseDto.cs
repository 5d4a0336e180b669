namespace VelbeTec.Platform.Application.Projects;

/// <summary>
/// Ответ на POST /projects/{slug}:restore.
/// </summary>
public sealed record ProjectRestoreResponseDto(
    ProjectDto Project,
    string AccessToken,
    int ExpiresIn,
    string TokenType = "Bearer");
