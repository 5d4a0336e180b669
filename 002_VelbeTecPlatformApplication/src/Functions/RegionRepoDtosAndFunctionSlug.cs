namespace VelbeTec.Platform.Application.Functions;

using System.Text.RegularExpressions;
using VelbeTec.Platform.Application.Common;

public sealed record RegionDto(string Id, string Code, string City, string Country, string Continent, double Lon, double Lat, bool Enabled);
public sealed record UpdateRegionRequest(bool Enabled);

public sealed record RepoDto(string Provider, string Org, string RepoName, string DefaultBranch, bool Connected, DateTime UpdatedAt);
public sealed record ConnectRepoRequest(string Provider, string Org, string RepoName, string DefaultBranch);

public sealed record LocalDevSessionDto(
    string Id, string Developer, string Host, string CliVersion, DateTime StartedAt,
    IReadOnlyList<string> FunctionIds);

/// <summary>
/// Function slug. Lowercase letters, digits and single
/// dashes; must start with a letter; 3–50 characters.
/// </summary>
public static class FunctionSlug
{
    public const int MinLength = 3;
    public const int MaxLength = 50;

    /// <summary>
    /// The leading letter plus {2,49} gives 3 to 50 characters; keep these counts in step with
    /// MinLength and MaxLength.
    /// </summary>
    private static readonly Regex Shape = new(
        @"^[a-z][a-z0-9-]{2,49}$", RegexOptions.Compiled);

    /// <summary>Throws a 400 <see cref="DomainException"/> for an invalid slug.</summary>
    public static void Validate(string slug)
    {
        // This runs first so null never reaches slug.Length below.
        if (string.IsNullOrWhiteSpace(slug))
            throw DomainException.BadRequest("Function slug is required.");
        // Length is checked before shape so a bad length gets a precise message: a 51-character
        // slug reports "is 51 chars; must be 3–50" instead of the generic error.
        if (slug.Length is < MinLength or > MaxLength)
            throw DomainException.BadRequest(
                $"Function slug '{slug}' is {slug.Length} chars; must be {MinLength}–{MaxLength}.");
        // '_' never matches the shape; the explicit '--' check keeps the
        // message specific for the common mistake.
        if (!Shape.IsMatch(slug) || slug.Contains("--", StringComparison.Ordinal))
            throw DomainException.BadRequest(
                $"Function slug '{slug}' is invalid: use lowercase letters, digits and single dashes, start with a letter, no '_' or '--'.");
    }
}
