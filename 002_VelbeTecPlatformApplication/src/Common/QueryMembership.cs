using System.Text.Json;

namespace VelbeTec.Platform.Application.Common;

/// <summary>Reads string content from deserialized JSON element trees.</summary>
public static class QueryMembership
{
    /// <summary>Reads an element's string content, or <see langword="null"/> for a non-text value. Non-string scalar
    /// values (numbers, booleans) are kept as their JSON text.</summary>
    public static string? ElementText(JsonElement element) => element.ValueKind switch
    {
        JsonValueKind.String => element.GetString(),
        JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False => element.ToString(),
        _ => null,
    };

    /// <summary>
    /// A top-level array yields one entry per text-bearing item, in order; any other root is read
    /// as a single value. Objects, nested arrays and nulls are skipped, so ["a", 1, null] gives
    /// "a", "1".
    /// </summary>
    public static List<string> Elements(JsonElement root)
    {
        var elements = new List<string>();
        if (root.ValueKind is JsonValueKind.Array)
        {
            foreach (var element in root.EnumerateArray())
            {
                var text = ElementText(element);
                if (text is not null) elements.Add(text);
            }
        }
        else
        {
            var text = ElementText(root);
            if (text is not null) elements.Add(text);
        }
        return elements;
    }
}
