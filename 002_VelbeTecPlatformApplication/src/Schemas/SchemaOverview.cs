/*
 * Records for a schema snapshot of enums, parts and entities with a revision that defaults to
 * empty, and a filter that includes fields and descriptions by default.
 */
namespace VelbeTec.Platform.Application.Schemas;

public sealed record SchemaOverviewDto(
    IReadOnlyList<EnumDefDto> Enums,
    IReadOnlyList<PartDefDto> Parts,
    IReadOnlyList<EntityDefDto> Entities,
    string Revision = "");

public sealed record SchemaOverviewFilter
{
    public IReadOnlyList<string>? Kinds { get; init; }

    public IReadOnlyList<string>? Names { get; init; }

    public bool IncludeFields { get; init; } = true;

    public bool IncludeDescriptions { get; init; } = true;
}
