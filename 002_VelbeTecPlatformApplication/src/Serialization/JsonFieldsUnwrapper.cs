using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace VelbeTec.Platform.Application.Serialization;

/// <summary>
/// Mutation requests deserialize into <c>Dictionary&lt;string, object?&gt;</c>;
/// <c>System.Text.Json</c> parses each such object value as a
/// <c>JsonElement</c>, where <c>ToString()</c> does not give plain values.
/// Unwrap immediately after successful deserialization so canonicalization
/// and per-domain field validation see raw CLR values.
/// </summary>
public static class JsonFieldsUnwrapper
{
    /// <summary>Deep-copy <paramref name="source"/>, replacing every
    /// <see cref="JsonElement"/> node with its CLR equivalent (string /
    /// number / bool / null / list / dict).</summary>
    public static Dictionary<string, object?>? Unwrap(IReadOnlyDictionary<string, object?>? source)
    {
        // Null comes back as null, so optional bodies pass through without a separate check.
        if (source is null)
        {
            return null;
        }

        // The copy uses the default comparer, so a case-insensitive source dictionary becomes
        // case-sensitive. The source itself is not modified.
        var target = new Dictionary<string, object?>(source.Count);
        foreach (var (key, value) in source)
        {
            // Numbers decode as 3 → long 3 and 1.5 → double 1.5. A nested JSON object that repeats
            // a property name makes ToDictionary throw ArgumentException.
            target[key] = UnwrapValue(value);
        }

        return target;
    }

    /// <summary>Type-dispatched unwrap of one value: a <see cref="JsonElement"/>
    /// becomes its CLR equivalent, anything else passes through.</summary>
    private static object? UnwrapValue(object? value) => value is JsonElement element
        ? UnwrapJsonElement(element)
        : value;

    /// <summary>Per-<see cref="JsonValueKind"/> decode, recursing into arrays and
    /// objects.</summary>
    private static object? UnwrapJsonElement(JsonElement je) => je.ValueKind switch
    {
        JsonValueKind.String => je.GetString(),
        // Prefer int64, then double, falling back to the raw JSON text for
        // values neither primitive can represent.
        JsonValueKind.Number => je.TryGetInt64(out long asInt)
            ? asInt
            : je.TryGetDouble(out double asDouble)
                ? asDouble
                : je.GetRawText(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Null => null,
        JsonValueKind.Undefined => null,
        JsonValueKind.Array => je.EnumerateArray().Select(UnwrapJsonElement).ToList(),
        JsonValueKind.Object => je.EnumerateObject().ToDictionary(p => p.Name, p => UnwrapJsonElement(p.Value)),
        _ => je.GetRawText(),
    };
}
