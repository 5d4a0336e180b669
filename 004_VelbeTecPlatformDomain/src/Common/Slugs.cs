using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace VelbeTec.Platform.Domain.Common;

/// <summary>
/// Helpers for generated URL slugs: sanitizing a name into a slug base and
/// appending or stripping a random suffix.
/// </summary>
public static class Slugs
{
    /// <summary>Crockford base32 (lower-case variant) — URL-safe, 32 chars;
    /// the letters i, l, o, u are excluded.</summary>
    public const string CrockfordLower = "0123456789abcdefghjkmnpqrstvwxyz";

    /// <summary>Length of the random suffix.</summary>
    public const int SuffixLength = 5;

    /// <summary>Max length of the sanitized base before the suffix
    /// is appended.</summary>
    public const int MaxBaseLength = 40;

    /// <summary>Max length of a project slug base.</summary>
    public const int ProjectMaxBaseLength = 35;

    /// <summary>Lower-case + replace every character that doesn't match
    /// <c>[a-z0-9]</c> with <c>-</c>, collapse runs of <c>-</c>, trim leading / trailing
    /// dashes, cap length. The caller appends <see cref="RandomSuffix"/>.</summary>
    public static string Base(string name)
    {
        // Null name yields an empty slug base.
        var source = name ?? string.Empty;

        // Non-ASCII letters such as accented ones become dashes, not transliterations.
        var cleaned = new string(
            source.ToLowerInvariant()
                .Select(c => (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') ? c : '-')
                .ToArray());

        // Example: "My  Game!!" becomes "my--game--" then "my-game".
        var collapsed = CollapseDashes.Replace(cleaned, "-").Trim('-');

        if (collapsed.Length > MaxBaseLength)
        {
            // Cutting can expose a trailing dash, hence the second trim.
            collapsed = collapsed[..MaxBaseLength].Trim('-');
        }

        return collapsed;
    }

    /// <summary>Project-kind variant: <see cref="Base"/> then guarantee a
    /// leading <c>p-</c> prefix when the result doesn't start with a letter, and
    /// cap at <see cref="ProjectMaxBaseLength"/> chars.</summary>
    public static string ProjectBase(string name)
    {
        var b = Base(name);
        if (b.Length == 0)
        {
            // An empty base would leave the slug with nothing before the suffix, so a single
            // letter stands in.
            return "p";
        }
        // Ensures a project slug starts with a letter; e.g. "42abc" becomes "p-42abc".
        if (b[0] < 'a' || b[0] > 'z')
        {
            b = "p-" + b;
        }
        if (b.Length > ProjectMaxBaseLength)
        {
            // The p- prefix can push a 35-char base over the cap, so capping comes after
            // prefixing.
            b = b[..ProjectMaxBaseLength].TrimEnd('-');
        }
        return b;
    }

    /// <summary>Strip a known <c>-XXXXX</c> random suffix off the end of a
    /// slug, if present.</summary>
    public static string StripTrailingSuffix(string? slug)
    {
        var s = slug ?? string.Empty;
        // Any trailing dash plus five alphabet chars is stripped, including a real word like
        // "-games".
        return TrailingSuffix.Replace(s, string.Empty);
    }

    /// <summary>5-char random Crockford-base32 suffix (e.g. <c>a3f7z</c>).</summary>
    public static string RandomSuffix()
    {
        Span<byte> bytes = stackalloc byte[SuffixLength];
        RandomNumberGenerator.Fill(bytes);
        Span<char> chars = stackalloc char[SuffixLength];
        for (var i = 0; i < SuffixLength; i++)
        {
            // 32 symbols divide 256 evenly, so the suffix characters are uniformly distributed.
            chars[i] = CrockfordLower[bytes[i] % CrockfordLower.Length];
        }
        return new string(chars);
    }

    private static readonly Regex CollapseDashes = new("-+", RegexOptions.Compiled);
    /// <summary>
    /// Matches only the lower-case alphabet, so upper-case suffixes are left in place.
    /// </summary>
    private static readonly Regex TrailingSuffix =
        new($"-[{CrockfordLower}]{{{SuffixLength}}}$", RegexOptions.Compiled);
}
