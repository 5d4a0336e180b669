using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Health;

/// <summary>
/// Status bundle for a project: one entry per function.
/// </summary>
public sealed record ProjectStatusModel(
    [property: JsonPropertyName("project_slug")] string ProjectSlug,
    [property: JsonPropertyName("generated_at")] DateTime GeneratedAt,
    [property: JsonPropertyName("functions")] IReadOnlyList<ProjectFunctionStatusModel> Functions
);
