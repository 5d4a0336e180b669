/*
 * Typed-schema vocabulary. Field type, cardinality, player-delete policy, entity ownership and
 * read access are enums read and written through JsonStringEnumConverter with explicit wire names.
 * Schema scope and declaration source are string constants. For the enums, the attribute text is
 * the contract and the C# member names are not.
 */
namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// The typed schema's field types, with their wire spelling per value.
/// </summary>
[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter<FieldType>))]
public enum FieldType
{
    [System.Text.Json.Serialization.JsonStringEnumMemberName("text")] Text,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("longtext")] Longtext,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("integer")] Integer,
    /// <summary>
    /// Integer, Decimal and Number are three distinct wire values, and each string maps to exactly
    /// one member.
    /// </summary>
    [System.Text.Json.Serialization.JsonStringEnumMemberName("decimal")] Decimal,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("number")] Number,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("boolean")] Boolean,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("datetime")] Datetime,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("date")] Date,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("email")] Email,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("url")] Url,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("uuid")] Uuid,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("json")] Json,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("enum")] Enum,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("reference")] Reference,
    /// <summary>Record relation.</summary>
    [System.Text.Json.Serialization.JsonStringEnumMemberName("relation")] Relation,
    /// <summary>Nested typed subtable of the owning record.</summary>
    [System.Text.Json.Serialization.JsonStringEnumMemberName("inclusion")] Inclusion
}

/// <summary>
/// Read as "one" or "many". JsonStringEnumConverter with its defaults also accepts integer values.
/// </summary>
[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter<FieldCardinality>))]
public enum FieldCardinality
{
    [System.Text.Json.Serialization.JsonStringEnumMemberName("one")] One,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("many")] Many
}

[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter<OnPlayerDeletePolicy>))]
public enum OnPlayerDeletePolicy
{
    /// <summary>
    /// These wire names use hyphens, such as "cascade-delete", unlike the snake_case of the records
    /// query operators.
    /// </summary>
    [System.Text.Json.Serialization.JsonStringEnumMemberName("cascade-delete")] CascadeDelete,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("restrict")] Restrict,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("anonymise")] Anonymise
}

/// <summary>Schema scope: a system schema or a user-space one.</summary>
public static class SchemaScope
{
    /// <summary>
    /// Plain strings rather than an enum, so callers compare the raw text. The user-space value is
    /// hyphenated.
    /// </summary>
    public const string System = "system";
    public const string UserSpace = "user-space";
}

/// <summary>Declaration source of a part/entity: <see cref="Code"/> is application-owned;
/// <see cref="Admin"/> is hand-edited.</summary>
public static class SchemaSource
{
    /// <summary>
    /// Admin marks hand-edited declarations and Code marks application-owned ones.
    /// </summary>
    public const string Admin = "admin";
    public const string Code = "code";
}

/// <summary>Entity ownership.</summary>
[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter<EntityOwnedBy>))]
public enum EntityOwnedBy
{
    /// <summary>
    /// Player is the only ownership value, so deserialising any other string fails.
    /// </summary>
    [System.Text.Json.Serialization.JsonStringEnumMemberName("player")] Player
}
/// <summary>An entity's read gate. The default is owner.</summary>
[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter<EntityReadAccess>))]
public enum EntityReadAccess
{
    /// <summary>
    /// Owner is declared first and so has underlying value 0. That makes default(EntityReadAccess)
    /// equal Owner, matching the documented default.
    /// </summary>
    [System.Text.Json.Serialization.JsonStringEnumMemberName("owner")] Owner,
    [System.Text.Json.Serialization.JsonStringEnumMemberName("public")] Public
}
