/*
 * Immutable records for a dashboard that records the source it was cloned from, plus the request
 * shapes used to create and update one.
 */
namespace VelbeTec.Platform.Application.Analytics;

public sealed record AnalyticsDashboardCloneDto(
    string Id,
    string Name,
    string? Description,
    string ClonedFrom,
    Dictionary<string, object>? Filters,
    string OwnerId,
    bool IsShared,
    DateTime CreatedAt,
    DateTime UpdatedAt);

public sealed record CreateDashboardCloneRequest(
    string Baseline,
    string Name,
    Dictionary<string, object>? Filters,
    string? Description);

/// <summary>
/// Both fields are nullable, so a request may carry either, both or neither.
/// </summary>
public sealed record UpdateDashboardCloneRequest(
    string? Name,
    Dictionary<string, object>? Filters);
