/*
 * Finds a declared field name that differs from a written name only by letter case, and builds the
 * error text that offers it. For drops fields that carry a pending delete time and passes the rest
 * of the names to AmongNames. The Sentence, Hint and SegmentSentence texts each begin with a
 * space, so they can be appended to an existing message.
 */
namespace VelbeTec.Platform.Domain.Schemas;

public static class FieldNameCaseSuggestion
{
    public static string? For(IEnumerable<FieldDefinition>? fields, string name) =>
        AmongNames(fields?.Where(f => !f.PendingDeleteAt.HasValue).Select(f => f.Name), name);

    public static string? AmongNames(IEnumerable<string>? declared, string name)
    {
        // Returns null on an empty name or a null list. Empty declared names are skipped.
        if (string.IsNullOrEmpty(name) || declared == null) return null;
        string? fold = null;
        foreach (var d in declared)
        {
            if (string.IsNullOrEmpty(d)) continue;
            // An exact match means the name is valid, so null wins even over a case-only match
            // seen earlier. With declared names "Id" and "id" and the name "id", the result is
            // null.
            if (string.Equals(d, name, StringComparison.Ordinal)) return null;
            // Only the first case-insensitive match is kept, so for the name "NAME" the result for
            // "Name" then "name" is "Name".
            if (fold == null && string.Equals(d, name, StringComparison.OrdinalIgnoreCase)) fold = d;
        }
        return fold;
    }

    public static string Sentence(string written, string declared) =>
        $" There is no field '{written}'; did you mean '{declared}'? " +
        "Field names are matched exactly, including case.";

    public static string Hint(string declared) =>
        " Did you mean '" + declared + "'? Field names are matched exactly, including case.";

    public static string SegmentSentence(string written, string declared) =>
        $" No segment of that path names a field '{written}'; did you mean '{declared}'? " +
        "Field names are matched exactly, including case.";
}
