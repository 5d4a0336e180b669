namespace VelbeTec.Platform.Application.Common;

/// <summary>
/// Derives an entity ETag from its stored version and evaluates the strong
/// <c>If-Match</c> condition. Reads emit the entity's current ETag; mutations
/// must carry <c>If-Match</c>, which is evaluated against the row's current
/// version (a missing header is <c>PRECONDITION_REQUIRED</c>, a mismatch is
/// <c>ETAG_MISMATCH</c>) before changing state.
/// </summary>
public static class EntityTag
{
    /// <summary>The strong ETag for a row version: quotes around the version's
    /// millisecond ticks in hex.</summary>
    public static string For(DateTime version) =>
        $"\"{StorageInstant.ToMillisecondTicks(version.Ticks):x}\"";

    /// <summary>Success-or-throw over the raw <c>If-Match</c> header and the
    /// entity's current ETag.
    /// Absent/blank → <c>PRECONDITION_REQUIRED</c>; <c>*</c> matches any
    /// current state; otherwise the CSV list must contain the exact ETag string,
    /// matched verbatim, or the call throws <c>ETAG_MISMATCH</c>.</summary>
    public static void EnsureRequiredMatch(string? ifMatch, string currentETag)
    {
        if (string.IsNullOrWhiteSpace(ifMatch))
        {
            throw DomainException.PreconditionRequired();
        }

        var value = ifMatch.Trim();
        // The wildcard counts only when it is the whole trimmed header. Inside a list, "*" is
        // compared as a literal tag.
        if (value == "*")
        {
            return;
        }

        // Entries are trimmed and empty ones dropped, so ` "a" , , "b" ` yields two candidates.
        // The comparison is ordinal and case-sensitive, so a W/-prefixed entry matches only an
        // identically prefixed tag.
        foreach (var candidate in value.Split(
            ',',
            StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
        {
            if (candidate == currentETag)
            {
                return;
            }
        }

        // This also covers a header made only of commas, which leaves no candidates.
        throw DomainException.PreconditionFailed();
    }
}
