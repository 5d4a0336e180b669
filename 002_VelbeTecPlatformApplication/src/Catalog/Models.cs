using System.Text.RegularExpressions;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Domain.Catalog;

namespace VelbeTec.Platform.Application.Catalog;

/// <summary>
/// A platform as the editor shows it: its id, display name, short label, emoji, the placeholder
/// text used in its fields, and the name of its store console.
/// </summary>
public sealed record PlatformDto(
    string Id,
    string Name,
    string Short,
    string Emoji,
    string Placeholder,
    string ConsoleName);

/// <summary>
/// A catalog SKU — the opaque universal key for a product, and the thing an
/// <c>entitlement.grant</c> grants.
/// </summary>
public static partial class CatalogSku
{
    /// <summary>
    /// The SKU rule, shared verbatim by this validation and the platform API spec's path
    /// parameter: lowercase letters, digits, and underscores, 1–64 characters.
    /// </summary>
    public const string Rule = "^[a-z0-9_]{1,64}$";

    /// <summary>Whether <paramref name="sku"/> matches <see cref="Rule"/>.</summary>
    public static bool IsValid(string? sku) =>
        sku is not null && Pattern().IsMatch(sku);

    /// <summary>
    /// Returns <paramref name="sku"/> unchanged, or throws
    /// <see cref="DomainException.InvalidSkuFormat"/> when it does not match
    /// <see cref="Rule"/> — so a committed catalog always holds well-formed SKUs.
    /// </summary>
    public static string EnsureValid(string sku)
    {
        // A null sku fails IsValid too, so it reaches this throw instead of a null dereference in
        // the regex; the exception gets an empty string in its place. Uppercase letters, hyphens
        // and strings over 64 characters also land here, e.g. "Gold_Pack" or "gold-pack".
        if (!IsValid(sku))
            throw DomainException.InvalidSkuFormat(sku ?? string.Empty);
        // Nothing is trimmed or lowercased, so callers must normalize before calling.
        return sku;
    }

    /// <summary>
    /// The rule as a compiled pattern. <c>\z</c> rather than <c>$</c>: <c>$</c>
    /// also matches just before a trailing newline, which would let "sku\n" through.
    /// </summary>
    [GeneratedRegex(@"^[a-z0-9_]{1,64}\z", RegexOptions.CultureInvariant)]
    private static partial Regex Pattern();
}

/// <summary>Result of resolving one product's metadata into local terms.</summary>
public sealed record ConnectResult(
    bool Ok,
    Dictionary<string, object>? ResolvedMetadata,
    MappingError? Error);
