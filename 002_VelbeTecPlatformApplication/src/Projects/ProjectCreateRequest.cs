namespace VelbeTec.Platform.Application.Projects;

/// <summary>
/// Тело запроса создания проекта (ProjectCreateRequest).
/// Соответствует ProjectCreateRequest (openapi.yaml).
/// </summary>
public sealed record ProjectCreateRequest(
    string Name,
    string Slug,
    string Description,
    string Region,
    ProjectIconDto Icon);
