using System;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Projects;

/// <summary>
/// Полное представление проекта.
/// Соответствует ProjectDTO (openapi.yaml).
/// </summary>
public sealed record ProjectDto(
    string Name,
    string Slug,
    ProjectIconDto Icon,
    string Region,
    string RegionCity,
    string Description,
    bool IsExample,
    ExampleLinksDto ExampleLinks,
    ProjectSummaryDto Summary,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    UserRefDto CreatedBy,
    DateTime LastOpenedAt,
    PendingStateDto Pending,
    string State = "active",
    DateTime? DeletedAt = null,
    DateTime? PurgeAt = null,
    bool PurgeHeld = false,
    string? PurgeError = null);
