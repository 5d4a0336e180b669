using System;
using System.Collections.Generic;
using System.Text;

namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// Normalisation of schema names into something valid as an entity slug (the URL path segment) and as a
/// field identifier (the storage column suffix).
///
/// Entity slugs are lowercase snake_case. Field identifiers keep their original case. Both gather
/// letters and digits and collapse everything else into single underscores.
/// </summary>
public static class SchemaIdentifier
{
    /// <summary>
    /// PostgreSQL silently truncates identifiers at 63 bytes, which would turn two distinct fields into
    /// the same column. Names are capped instead so the collision surfaces as a visible rename rather
    /// than as corrupted data.
    /// </summary>
    public const int MaxIdentifierLength = 63;

    /// <summary>The prefix the storage layer reserves for its own bookkeeping columns.</summary>
    public const char StorageInternalPrefix = '_';

    /// <summary>
    /// Storage-internal field names that user fields must not collide with.
    /// </summary>
    public static readonly IReadOnlySet<string> StorageManagedFieldNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "owner_player_id",
        "SchemaRef",
        "SchemaVersion"
    };

    /// <summary>
    /// Audit columns the framework manages itself. A user field with one of these names would otherwise
    /// be silently invisible in <c>audit_history</c>.
    /// </summary>
    public static readonly IReadOnlySet<string> ReservedColumnNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "Id",
        "CreatedAt",
        "UpdatedAt"
    };

    /// <summary>
    /// Lowercase snake_case form suitable for an entity slug (and so for a URL path segment).
    /// <c>"_"</c> for input with no usable characters.
    /// </summary>
    public static string Slug(string? name) => Normalize(name, lower: true);

    /// <summary>
    /// Identifier form suitable for a field name (and so a storage column suffix): original case kept,
    /// leading digit guarded. <c>"_"</c> for input with no usable characters.
    /// </summary>
    public static string Identifier(string? name) => Normalize(name, lower: false);

    /// <summary>True for a name the framework manages as an audit column on every physical table.</summary>
    public static bool IsReservedColumn(string? name)
        => !string.IsNullOrEmpty(name) && ReservedColumnNames.Contains(name);

    /// <summary>
    /// True for a field name the storage layer owns and writes itself: one of the storage-managed names
    /// or anything under the internal prefix.
    /// </summary>
    public static bool IsStorageManagedField(string? name) => !string.IsNullOrEmpty(name) &&
        (name[0] == StorageInternalPrefix || StorageManagedFieldNames.Contains(name));

    /// <summary>
    /// Examples: Slug("  Player Score-2 ") gives "player_score_2", Identifier("Hit Points") gives
    /// "Hit_Points", and Slug("2nd place!") gives "_2nd_place".
    /// </summary>
    private static string Normalize(string? name, bool lower)
    {
        // Null or blank input becomes the "_" placeholder, so callers never receive an empty name.
        if (string.IsNullOrWhiteSpace(name)) return "_";

        // Build the snake_case form in one pass: gather letters and digits, and collapse every run of
        // other characters (spaces, dashes, punctuation) into a single underscore.
        var sb = new StringBuilder(name.Length);
        // Starting as true drops leading separators. Because '_' counts as a separator, input
        // "_foo" becomes "foo", so a leading underscore only comes from the placeholder or the
        // digit guard.
        var lastWasUnderscore = true;
        foreach (var ch in name.Trim())
        {
            // The letter and digit test is Unicode-aware, so accented and non-Latin letters are
            // kept.
            if (char.IsLetterOrDigit(ch))
            {
                // The invariant lowercasing keeps slugs identical whatever the server's culture.
                sb.Append(lower ? char.ToLowerInvariant(ch) : ch);
                lastWasUnderscore = false;
            }
            else if (!lastWasUnderscore)
            {
                sb.Append('_');
                lastWasUnderscore = true;
            }
        }

        // This removes the separator left by trailing punctuation. For example, "score!" gives
        // "score".
        var value = sb.ToString().TrimEnd('_');
        // Input made only of separators, such as "--!", ends up empty here and becomes the "_"
        // placeholder.
        if (value.Length == 0) value = "_";
        // A leading digit gets a '_' prefix, so "3d model" becomes "_3d_model". The prefix counts
        // toward the 63-byte cap applied next.
        if (char.IsDigit(value[0])) value = "_" + value;
        // Stop within the first 63 UTF-8 bytes so a name PostgreSQL would truncate does not collide silently.
        if (value.Length > MaxIdentifierLength) value = value[..MaxIdentifierLength];
        while (Encoding.UTF8.GetByteCount(value) > MaxIdentifierLength) value = value[..^1];
        return value;
    }
}
