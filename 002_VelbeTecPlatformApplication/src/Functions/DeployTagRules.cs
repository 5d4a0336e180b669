using System.Text.RegularExpressions;

namespace VelbeTec.Platform.Application.Functions;

/// <summary>
/// The portable deploy-tag shape as a pure string check: no exceptions, no error codes, so callers can reuse the regex and the length arithmetic instead of re-implementing them.
/// </summary>
public static class DeployTagRules
{
    /// <summary>The DNS-1035 cap on a {service}-{tag} deployment name.</summary>
    public const int MaxCombinedWithServiceName = 46;
    /// <summary>The longest platform service name length, so a tag derived against this check stays under the cap on every platform service.</summary>
    public const int PlatformServiceNameLength = 24;
    /// <summary>The minimum useful deploy tag length.</summary>
    public const int MinLength = 3;
    /// <summary>
    /// 46 - 24 = 22, the longest tag that fits next to any platform service name.
    /// </summary>
    public const int MaxLength = MaxCombinedWithServiceName - PlatformServiceNameLength;

    /// <summary>Null when <paramref name="tag"/> is well-formed, else a reason the caller interpolates behind "Deploy tag '{tag}' ".</summary>
    public static string? Check(string tag) => Check(tag, MaxLength);

    /// <summary>The combined-length check against a specific service name, so tags longer than the 22-char worst case are accepted when the name is known to be shorter; a null name falls back to the platform worst case.</summary>
    public static string? CheckForService(string tag, string serviceName) => Check(tag, MaxCombinedWithServiceName - (serviceName?.Length ?? PlatformServiceNameLength));

    private static string? Check(string tag, int maxLength)
    {
        // The null/empty test runs first so a null tag never reaches IsMatch. The pattern accepts
        // one- and two-char tags like "a" or "a1", so the length floor is enforced separately
        // below.
        if (string.IsNullOrEmpty(tag) || !Shape.IsMatch(tag)) { return "must start with a lowercase letter, contain only lowercase letters, digits and dashes, and end with a letter or digit."; }
        if (tag.Length < MinLength) { return $"is too short ({tag.Length} chars; need at least {MinLength})."; }
        // For a 10-char service name the limit is 46 - 10 = 36. Names longer than 43 chars leave a
        // budget under 3, so no tag passes and the message reports 3.
        if (tag.Length > maxLength) { return $"is too long ({tag.Length} chars; max {(maxLength < MinLength ? MinLength : maxLength)})."; }
        return null;
    }

    private static readonly Regex Shape = new(@"^[a-z]([a-z0-9-]*[a-z0-9])?$", RegexOptions.Compiled);
}
