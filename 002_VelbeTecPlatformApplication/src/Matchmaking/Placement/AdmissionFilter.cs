using System.Text.Json;

namespace VelbeTec.Platform.Application.Matchmaking.Placement;

/// <summary>The v1 filter ops — exact / thresholds / presence.</summary>
public enum AdmissionFilterOp
{
    Eq,
    Gte,
    Lte,
    Exists,
}

/// <summary>
/// The PARSED form of <c>PlacementConfig.AdmissionFilter</c>. The DB column stays JSON text; every
/// reader goes through this ONE shape, so the JSON structure is read by exactly one code path.
/// <para/>
/// v1 grammar: exactly one clause, <c>owns</c>:
/// <c>{"owns":{"entity":"X","field":"f","op":"eq|gte|lte|exists","value":<scalar>}}</c>. <c>exists</c>
/// omits <c>value</c>; every other op requires it.
/// </summary>
/// <param name="Entity">The table's logical name.</param>
/// <param name="Field">The single text <c>field</c> the op compares.</param>
/// <param name="Op">The comparison op.</param>
/// <param name="ValueText">The compared value as text (null for <see cref="AdmissionFilterOp.Exists"/>).</param>
public sealed record ParsedAdmissionFilter(
    string Entity, string Field, AdmissionFilterOp Op, string? ValueText)
{
    /// <summary>
    /// Parses <paramref name="json"/>. On success <paramref name="filter"/> is set and
    /// <paramref name="error"/> null; on failure <paramref name="error"/> carries the
    /// message and <paramref name="filter"/> is null. A null/whitespace document is
    /// NOT a parse call — callers treat absence as "no clause" before asking.
    /// </summary>
    public static bool TryParse(string json, out ParsedAdmissionFilter? filter, out string? error)
    {
        filter = null;
        error = null;

        JsonDocument doc;
        try
        {
            // A null document becomes "", which fails to parse. The caller gets the "valid JSON"
            // error instead of an exception.
            doc = JsonDocument.Parse(json ?? string.Empty);
        }
        catch (JsonException)
        {
            error = "admission_filter must be valid JSON.";
            return false;
        }

        // The filter keeps only copied strings, so nothing refers into the document once it is
        // disposed.
        using (doc)
        {
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                error = "admission_filter must be a JSON object.";
                return false;
            }

            // The one clause. An unknown key is refused rather than ignored.
            JsonElement owns = default;
            var sawOwns = false;
            foreach (var prop in root.EnumerateObject())
            {
                // A repeated "owns" key is not refused. The last occurrence overwrites the earlier
                // one.
                if (prop.NameEquals("owns")) { owns = prop.Value; sawOwns = true; continue; }
                error = $"admission_filter has an unknown key '{prop.Name}' — v1 supports only 'owns'.";
                return false;
            }
            if (!sawOwns)
            {
                error = "admission_filter must have an 'owns' key.";
                return false;
            }

            return TryParseOwns(owns, out filter, out error);
        }
    }

    private static bool TryParseOwns(JsonElement owns, out ParsedAdmissionFilter? filter, out string? error)
    {
        filter = null;
        error = null;
        if (owns.ValueKind != JsonValueKind.Object)
        {
            error = "'owns' must be a JSON object.";
            return false;
        }

        string? entity = null, field = null, opText = null;
        var sawValue = false;
        var value = default(JsonElement);
        // Repeated keys inside owns also resolve to their last occurrence. An empty string for
        // entity or field passes here and is refused below.
        foreach (var prop in owns.EnumerateObject())
        {
            switch (prop.Name)
            {
                case "entity":
                    if (prop.Value.ValueKind != JsonValueKind.String)
                        { error = "'owns.entity' must be a string."; return false; }
                    entity = prop.Value.GetString();
                    break;
                case "field":
                    if (prop.Value.ValueKind != JsonValueKind.String)
                        { error = "'owns.field' must be a string."; return false; }
                    field = prop.Value.GetString();
                    break;
                case "op":
                    if (prop.Value.ValueKind != JsonValueKind.String)
                        { error = "'owns.op' must be a string."; return false; }
                    opText = prop.Value.GetString();
                    break;
                case "value":
                    sawValue = true;
                    value = prop.Value;
                    break;
                default:
                    error = $"'owns' has an unknown key '{prop.Name}'.";
                    return false;
            }
        }

        if (string.IsNullOrEmpty(entity)) { error = "'owns.entity' is required."; return false; }
        if (string.IsNullOrEmpty(field)) { error = "'owns.field' is required."; return false; }

        // Matching is case-sensitive, so "EQ" is refused. A missing op leaves opText null and is
        // refused too.
        var op = opText switch
        {
            "eq" => AdmissionFilterOp.Eq,
            "gte" => AdmissionFilterOp.Gte,
            "lte" => AdmissionFilterOp.Lte,
            "exists" => AdmissionFilterOp.Exists,
            _ => (AdmissionFilterOp?)null,
        };
        if (op is null) { error = "'owns.op' must be one of: eq, gte, lte, exists."; return false; }

        if (op == AdmissionFilterOp.Exists)
        {
            // Any "value" key is refused here, even "value": null.
            if (sawValue)
            {
                error = "'owns.value' must be absent when op is 'exists'.";
                return false;
            }
            filter = new ParsedAdmissionFilter(entity!, field!, op.Value, null);
            return true;
        }

        // An explicit JSON null counts as missing. Arrays and objects get past this check and are
        // refused by ScalarText below.
        if (!sawValue || value.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            error = "'owns.value' is required for this op.";
            return false;
        }

        // Numbers and booleans keep their raw JSON text, so 1.50 stays "1.50", not "1.5", and true
        // becomes "true".
        var text = ScalarText(value);
        if (text is null)
        {
            error = "'owns.value' must be a scalar (string, number, or boolean).";
            return false;
        }

        filter = new ParsedAdmissionFilter(entity!, field!, op.Value, text);
        return true;
    }

    /// <summary>The scalar's comparison text.</summary>
    private static string? ScalarText(JsonElement el) => el.ValueKind switch
    {
        JsonValueKind.String => el.GetString(),
        JsonValueKind.True or JsonValueKind.False or JsonValueKind.Number => el.GetRawText(),
        _ => null,
    };
}
