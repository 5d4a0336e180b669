/*
 * Gives every field in a list a positive wire id that is unique in that list, up to a ceiling of
 * 2^28 - 1. NeedsBackfill reports whether any id is missing or whether the counter has fallen
 * behind. Backfill repairs a list in place and returns the advanced counter. Assign gives incoming
 * fields ids, reusing the stored id for the same field where one can be matched. New ids always
 * come from Mint, which only counts upward.
 */
namespace VelbeTec.Platform.Domain.Schemas;

public static class SchemaWireIds
{
    public const int FirstFieldWireId = 1;
    public const int MaxFieldWireId = (1 << 28) - 1;

    /// <summary>
    /// True if any id is zero or negative, or if the counter is not above the highest id. For an
    /// empty list the highest id is taken as 0, so a counter of 0 also gives true.
    /// </summary>
    public static bool NeedsBackfill(IReadOnlyList<FieldDefinition> fields, int nextFieldWireId) =>
        fields.Any(f => f.WireId <= 0) || nextFieldWireId <= fields.Select(f => f.WireId).DefaultIfEmpty(0).Max();

    public static int Backfill(List<FieldDefinition> fields, int nextFieldWireId)
    {
        // The counter starts above the stored value, above 1 and above every existing id. For a
        // stored counter of 0 and ids {3, 0}, next is max(1, 4) = 4, the zero id becomes 4, and 5
        // is returned.
        var next = Math.Max(Math.Max(nextFieldWireId, FirstFieldWireId), HighestOf(fields) + 1);
        var taken = new HashSet<int>();
        foreach (var field in fields)
        {
            // The first field with a given id keeps it, and later duplicates are renumbered.
            // Minted ids are above every existing id, so they cannot clash.
            if (field.WireId <= 0 || !taken.Add(field.WireId))
            {
                field.WireId = Mint(ref next);
                taken.Add(field.WireId);
            }
        }
        return next;
    }

    public static int Assign(List<FieldDefinition> fields, IReadOnlyList<FieldDefinition>? stored, int storedNextFieldWireId)
    {
        // The stored fields are copied, so backfilling them leaves the caller's stored list
        // untouched.
        var current = stored?.Select(Copy).ToList() ?? new List<FieldDefinition>();
        var next = Backfill(current, storedNextFieldWireId);
        // The counter also moves past any id already on an incoming field, so a minted id cannot
        // equal one of them.
        next = Math.Max(next, HighestOf(fields) + 1);
        var byCode = new Dictionary<string, FieldDefinition>(StringComparer.Ordinal);
        var byName = new Dictionary<string, FieldDefinition>(StringComparer.Ordinal);
        foreach (var field in current)
        {
            // TryAdd keeps the first stored field for a repeated Id or name.
            if (!string.IsNullOrEmpty(field.Id)) byCode.TryAdd(field.Id, field);
            byName.TryAdd(field.Name, field);
        }

        var taken = new HashSet<int>();
        foreach (var field in fields)
        {
            // A positive id that is the first of its value is kept as it is, even if it differs
            // from the stored one.
            if (field.WireId > 0 && taken.Add(field.WireId)) continue;
            field.WireId = 0;
            // A non-empty Id is looked up first. If it finds nothing, a stored field with the same
            // name is used, but only if its type is identical, so a field that changed type under
            // the same name gets a new id.
            var match = !string.IsNullOrEmpty(field.Id) && byCode.TryGetValue(field.Id, out var byCodeMatch)
                ? byCodeMatch
                : byName.TryGetValue(field.Name, out var byNameMatch) && string.Equals(byNameMatch.Type, field.Type, StringComparison.Ordinal)
                    ? byNameMatch
                    : null;
            // If an earlier incoming field already claimed the matched id, this field mints a new
            // one instead of sharing it.
            if (match != null && taken.Add(match.WireId)) field.WireId = match.WireId;
            else
            {
                field.WireId = Mint(ref next);
                taken.Add(field.WireId);
            }
        }
        return next;
    }

    // Returns `next` and steps it. Never wraps, never clamps: a wrapped id
    // collides with a live field, and a clamped one collides silently, so
    // the only honest outcome at the ceiling is to refuse.
    private static int Mint(ref int next)
    {
        if (next > MaxFieldWireId)
            throw new InvalidOperationException($"no wire id is left on this schema element: the limit is {MaxFieldWireId}");
        return next++;
    }

    /// <summary>
    /// Returns 0 for an empty list, which is why callers add 1 to get a first candidate.
    /// </summary>
    private static int HighestOf(IEnumerable<FieldDefinition> fields) => fields.Select(f => f.WireId).DefaultIfEmpty(0).Max();

    private static FieldDefinition Copy(FieldDefinition f) => new()
    {
        Id = f.Id,
        Name = f.Name,
        Type = f.Type,
        WireId = f.WireId
    };
}
