/*
 * Immutable records carrying project-list search parameters and project display data (icon,
 * summary metrics, example links) between the application layer and its callers.
 */
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Projects;

/// <summary>Project list query parameters.</summary>
public sealed record ProjectSearch(
    bool IncludeExample,
    string? Q,
    string Sort,
    int Offset,
    int Take,
    bool OnlyDeleted = false,
    IReadOnlyCollection<string>? ProjectIds = null);

/// <summary>
/// Initials defaults to null when omitted.
/// </summary>
public sealed record ProjectIconDto(string Color, string? Initials = null);

/// <summary>
/// System.Text.Json writes and reads the 24-hour revenue under the key "revenue_24h", not the
/// property name.
/// </summary>
public sealed record ProjectSummaryDto(
    int Mau,
    [property: System.Text.Json.Serialization.JsonPropertyName("revenue_24h")] MoneyDto Revenue24h);

public sealed record ExampleLinksDto(
    string PlayUrl,
    string GithubUrl,
    string DocsUrl,
    string UnityZip,
    string UnitySize,
    string UnityMin);
