/*
 * Stores a schema migration for a project environment: its operations, its author, the target
 * state as JSON, an optional impact estimate, a lease, and apply or failure times, starting as a
 * draft. MigrationOps lists the operation names, and Normalise maps the one legacy name onto its
 * current form.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Schemas;

public class SchemaMigration : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string? Description { get; set; }
    public string Status { get; set; } = "draft";
    public List<MigrationOperationData> Operations { get; set; } = new();
    public string? CreatedById { get; set; }
    public string? CreatedByName { get; set; }
    public string? CreatedByEmail { get; set; }
    public string? TargetStateJson { get; set; }
    public MigrationImpactData? Impact { get; set; }
    public DateTime? AppliedAt { get; set; }
    public DateTime? FailedAt { get; set; }
    public string? Error { get; set; }
    public int? Version { get; set; }
    public string? LeaseOwner { get; set; }
    public DateTime? LeaseExpiresAt { get; set; }
}

/// <summary>
/// String constants name each migration operation. All is built from them by reflection.
/// </summary>
public static class MigrationOps
{
    public const string AddEnum = "add_enum";
    public const string RenameEnum = "rename_enum";
    public const string AddEnumValue = "add_enum_value";
    public const string RemoveEnumValue = "remove_enum_value";
    public const string AddPart = "add_part";
    public const string RenamePart = "rename_part";
    public const string AddEntity = "add_entity";
    public const string RenameEntity = "rename_entity";
    public const string AddField = "add_field";

    public const string DropField = "drop_field";
    public const string RenameField = "rename_field";
    public const string ChangeFieldType = "change_field_type";
    public const string SetFieldDefault = "set_field_default";
    /// <summary>
    /// This constant is private, so the reflection in All skips it, and only Normalise uses it.
    /// </summary>
    private const string LegacyRemoveField = "remove_field";

    /// <summary>
    /// Only public static string constants are picked up, so All holds the thirteen public names
    /// and leaves out the private legacy one and itself. Adding a public string constant here adds
    /// it to All automatically.
    /// </summary>
    public static readonly IReadOnlyList<string> All = typeof(MigrationOps)
        .GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
        .Where(f => f.IsLiteral && f.FieldType == typeof(string))
        .Select(f => (string)f.GetRawConstantValue()!)
        .ToList();

    /// <summary>
    /// The comparison is exact and case-sensitive, so "remove_field" becomes "drop_field" while
    /// "Remove_Field" and every other string come back unchanged.
    /// </summary>
    public static string Normalise(string op) =>
        string.Equals(op, LegacyRemoveField, StringComparison.Ordinal) ? DropField : op;
}

/// <summary>
/// An estimate of a migration's effect: rows touched, whether a backfill is needed, whether
/// compatibility breaks, and warnings.
/// </summary>
public class MigrationImpactData
{
    public int RowsAffectedEstimate { get; set; }
    public bool RequiresBackfill { get; set; }
    public bool BreaksCompatibility { get; set; }
    public List<MigrationWarningData> Warnings { get; set; } = new();
}
