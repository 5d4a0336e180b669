namespace VelbeTec.Platform.Domain.Schemas;

/// <summary>One sort term of a saved view.</summary>
public class SavedViewSort
{
}

/// <summary>A migration operation and the schema object it changes.</summary>
public class MigrationOperationData
{
}

/// <summary>A schema-safety warning.</summary>
public class MigrationWarningData
{
}
