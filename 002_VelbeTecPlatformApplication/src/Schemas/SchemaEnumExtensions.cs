/*
 * Maps the schema enums to their lowercase wire strings and back. There are ToWire overloads for
 * FieldType, FieldCardinality, EntityOwnedBy, EntityReadAccess and OnPlayerDeletePolicy, but this
 * class parses only FieldType and FieldCardinality back from text. Every switch throws
 * ArgumentOutOfRangeException on a value it does not list. Adding an enum member without its arm
 * therefore fails at runtime instead of producing a blank string.
 */
using System;
using VelbeTec.Platform.Domain.Schemas;

namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// Wire-format mapping for the schema vocabulary.
/// </summary>
public static class SchemaEnumExtensions
{
    /// <summary>
    /// Keep these arms in step with FieldTypeFromWire, or a value would serialise but fail to parse
    /// back.
    /// </summary>
    public static string ToWire(this FieldType v) => v switch
    {
        FieldType.Text => "text",
        FieldType.Longtext => "longtext",
        FieldType.Integer => "integer",
        FieldType.Decimal => "decimal",
        FieldType.Number => "number",
        FieldType.Boolean => "boolean",
        FieldType.Datetime => "datetime",
        FieldType.Date => "date",
        FieldType.Email => "email",
        FieldType.Url => "url",
        FieldType.Uuid => "uuid",
        FieldType.Json => "json",
        FieldType.Enum => "enum",
        FieldType.Reference => "reference",
        FieldType.Relation => "relation",
        FieldType.Inclusion => "inclusion",
        _ => throw new ArgumentOutOfRangeException(nameof(v), v, "Unknown field type"),
    };

    /// <summary>
    /// Matching is exact and case-sensitive, so "Text" or " text" throws. A null input also falls
    /// through to the throwing default arm.
    /// </summary>
    public static FieldType FieldTypeFromWire(string wire) => wire switch
    {
        "text" => FieldType.Text,
        "longtext" => FieldType.Longtext,
        "integer" => FieldType.Integer,
        "decimal" => FieldType.Decimal,
        "number" => FieldType.Number,
        "boolean" => FieldType.Boolean,
        "datetime" => FieldType.Datetime,
        "date" => FieldType.Date,
        "email" => FieldType.Email,
        "url" => FieldType.Url,
        "uuid" => FieldType.Uuid,
        "json" => FieldType.Json,
        "enum" => FieldType.Enum,
        "reference" => FieldType.Reference,
        "relation" => FieldType.Relation,
        "inclusion" => FieldType.Inclusion,
        _ => throw new ArgumentOutOfRangeException(nameof(wire), wire, "Unknown field type"),
    };

    /// <summary>
    /// Never yields null or empty, which CardinalityFromWire treats as unset.
    /// </summary>
    public static string ToWire(this FieldCardinality v) => v switch
    {
        FieldCardinality.One => "one",
        FieldCardinality.Many => "many",
        _ => throw new ArgumentOutOfRangeException(nameof(v), v, "Unknown cardinality"),
    };

    /// <summary>
    /// Unlike FieldTypeFromWire, a null or empty input returns null instead of throwing, so an
    /// absent cardinality reads as unset. A whitespace-only string such as " " still throws.
    /// </summary>
    public static FieldCardinality? CardinalityFromWire(string? wire) => wire switch
    {
        null or "" => null,
        "one" => FieldCardinality.One,
        "many" => FieldCardinality.Many,
        _ => throw new ArgumentOutOfRangeException(nameof(wire), wire, "Unknown cardinality"),
    };

    /// <summary>
    /// Player is the only mapped ownership; any other value throws.
    /// </summary>
    public static string ToWire(this EntityOwnedBy v) => v switch
    {
        EntityOwnedBy.Player => "player",
        _ => throw new ArgumentOutOfRangeException(nameof(v), v, "Unknown ownership"),
    };

    /// <summary>
    /// Owner and Public map to "owner" and "public"; anything else throws.
    /// </summary>
    public static string ToWire(this EntityReadAccess v) => v switch
    {
        EntityReadAccess.Owner => "owner",
        EntityReadAccess.Public => "public",
        _ => throw new ArgumentOutOfRangeException(nameof(v), v, "Unknown read policy"),
    };

    /// <summary>
    /// These wire strings can be hyphenated, so CascadeDelete becomes "cascade-delete" rather than
    /// a single lowercase word.
    /// </summary>
    public static string ToWire(this OnPlayerDeletePolicy v) => v switch
    {
        OnPlayerDeletePolicy.CascadeDelete => "cascade-delete",
        OnPlayerDeletePolicy.Restrict => "restrict",
        OnPlayerDeletePolicy.Anonymise => "anonymise",
        _ => throw new ArgumentOutOfRangeException(nameof(v), v, "Unknown on_player_delete policy"),
    };
}
