namespace VelbeTec.Platform.Cli.Publish;

using System.Text.RegularExpressions;
using VelbeTec.Platform.Application.Functions;

/// <summary>
/// Whether a project slug has the shape a service name needs: 3 to 50 lowercase letters, digits and single dashes,
/// starting with a letter and not ending with a dash. Each failure names the actual mistake and, where it can, the
/// replacement.
/// </summary>
internal static class SlugShape
{
    /// <summary>Null when the shape is fine; otherwise a short reason ending with a stop.</summary>
    internal static string? Check(string slug)
    {
        // The checks run in order, so each slug gets one reason, the most specific mistake found
        // first.
        if (string.IsNullOrEmpty(slug))
        {
            return "is empty.";
        }

        if (slug.Length < FunctionSlug.MinLength)
        {
            return $"is too short ({slug.Length} chars; need at least {FunctionSlug.MinLength}).";
        }

        if (slug.Length > FunctionSlug.MaxLength)
        {
            return $"is too long ({slug.Length} chars; max {FunctionSlug.MaxLength}).";
        }

        // Underscores, uppercase and spaces are caught before the general character check so that
        // the message can offer a direct replacement.
        if (slug.Contains('_'))
        {
            return "can't contain '_' (Cloud Run service names allow only lowercase letters, digits, and dashes). Try '" +
                   slug.Replace('_', '-') + "'.";
        }

        if (slug.Any(char.IsUpper))
        {
            return "must be all lowercase. Try '" + slug.ToLowerInvariant() + "'.";
        }

        if (slug.Contains(' '))
        {
            return "can't contain spaces. Try '" + slug.Replace(' ', '-') + "'.";
        }

        // default(char) is '\0', which is never allowed, so a slug made only of allowed characters
        // gives '\0' here.
        var offending = slug.FirstOrDefault(c => c is not ((>= 'a' and <= 'z') or (>= '0' and <= '9') or '-'));
        if (offending != default)
        {
            return $"contains '{offending}' which isn't allowed (only lowercase letters, digits, and dashes).";
        }

        // Runs after the character check, so a first character that fails here can only be a digit
        // or a dash.
        if (slug[0] is < 'a' or > 'z')
        {
            return $"must start with a lowercase letter (got '{slug[0]}').";
        }

        if (slug.EndsWith('-'))
        {
            return "can't end with a dash.";
        }

        // The replacement collapses any run of dashes into one, so "a---b" becomes "a-b".
        if (slug.Contains("--", StringComparison.Ordinal))
        {
            return "can't contain consecutive dashes ('--'). Try '" +
                   Regex.Replace(slug, "-+", "-") + "'.";
        }

        return null;
    }
}
