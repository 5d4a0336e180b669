/*
 * Request and filter records for the project endpoints: a patch request that can tell an omitted
 * description from an explicit null, filters for cursor-paged listing whose page size defaults to
 * PageLimit.Default, and an activity log entry.
 */
using System.Text.Json.Serialization;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Projects;

public sealed record ProjectPatchRequest
{
    public ProjectPatchRequest()
    {
    }

    public ProjectPatchRequest(
        string? name,
        string? slug,
        string? description,
        ProjectIconDto? icon,
        string? region,
        bool? clearExample = null)
    {
        Name = name;
        Slug = slug;
        // A null argument is skipped, so DescriptionProvided stays false; passing null here cannot
        // mark the description as supplied.
        if (description != null)
        {
            Description = description;
        }
        Icon = icon;
        Region = region;
        ClearExample = clearExample;
    }

    public string? Name { get; init; }
    public string? Slug { get; init; }
    private readonly string? _description;
    public string? Description
    {
        get => _description;
        // Any initializer that sets Description, even to null, flags it as supplied, so callers
        // can tell an explicit null from an absent value.
        init { _description = value; DescriptionProvided = true; }
    }
    /// <summary>
    /// Kept out of JSON; only the Description initializer sets it.
    /// </summary>
    [JsonIgnore]
    public bool DescriptionProvided { get; private init; }
    public ProjectIconDto? Icon { get; init; }
    public string? Region { get; init; }
    public bool? ClearExample { get; init; }
}

public sealed record ProjectsFilter(
    string? Q,
    bool IncludeExample,
    string? Sort,
    string? Cursor,
    int Limit = PageLimit.Default,
    bool Deleted = false);

public sealed record ProjectActivityEntryDto(
    string Id,
    DateTime At,
    UserRefDto Actor,
    string Verb,
    string ProjectId,
    string ProjectName,
    string? Detail);

public sealed record ProjectActivityFilter(
    string? ProjectId,
    string? Verb,
    DateTime? Since,
    DateTime? Until,
    string? Cursor,
    int Limit = PageLimit.Default);
