namespace VelbeTec.Platform.Application.Schemas
{
    /// <summary>A platform element a finding points at: identifier plus display name.</summary>
    public sealed record SchemaElementRef(string Id, string Name);
}
