namespace VelbeTec.Platform.Domain.Schemas;

/// <summary>One sort term of a saved view.</summary>
public class SavedViewSort
{
    public string Field { get; set; } = string.Empty;
    public string Dir { get; set; } = "asc";
}

/// <summary>A migration operation and the schema object it changes.</summary>
public class MigrationOperationData
{
    public string Op { get; set; } = string.Empty;
    public string TargetKind { get; set; } = string.Empty;
    public string TargetId { get; set; } = string.Empty;
    public string? FieldId { get; set; }
    public Dictionary<string, object?> Payload { get; set; } = new();
}

/// <summary>A schema-safety warning.</summary>
public class MigrationWarningData
{
    public string Code { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string TargetId { get; set; } = string.Empty;
}
