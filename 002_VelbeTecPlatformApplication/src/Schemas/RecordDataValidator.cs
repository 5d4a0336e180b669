using System.Collections;
using System.Text.Json;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Domain.Schemas;

namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// Write-time shape guard for a Record's dynamic data, called before a create or patch is stored.
/// <list type="number">
///   <item>name the fields exactly (or allow safe undeclared ones);</item>
///   <item>keep each declared field's cardinality consistent with its type;</item>
///   <item>keep each scalar value inside its declared <c>type</c>;</item>
///   <item>supply required fields and never clear them.</item>
/// </list>
/// Inline Parts are checked recursively when a Part resolver is given.
/// </summary>
public static class RecordDataValidator
{
    /// <summary>
    /// Every rejection thrown in this class uses this status, so any failure from it maps to one
    /// response code.
    /// </summary>
    private const int UnprocessableStatusCode = 422;

    /// <summary>
    /// Checks run in a fixed order, and each one throws on its first failing category. A body with
    /// both unknown and missing fields therefore reports only the unknown ones.
    /// </summary>
    public static void ValidateForCreate(
        TableDefinition entity,
        IReadOnlyDictionary<string, object> body,
        Func<string, SchemaPart?>? resolvePart = null)
    {
        ArgumentNullException.ThrowIfNull(entity);
        ArgumentNullException.ThrowIfNull(body);

        EnsureNoUnknownFields(entity.Name, entity.Fields, entity.AllowRawFields, body);
        EnsureNamedFieldsAreStorable(entity.Name, entity.Fields, body);
        EnsureScalarsFitTheirType(entity.Name, entity.Fields, body);
        EnsureRequiredPresent(entity, body);

        // Without a resolver, inline Part bodies get no field-level check beyond cardinality.
        if (resolvePart is not null)
            ValidateNestedParts(entity.Fields, body, resolvePart);
    }

    public static void ValidateForPatch(
        TableDefinition entity,
        IReadOnlyDictionary<string, object> patch,
        Func<string, SchemaPart?>? resolvePart = null)
    {
        ArgumentNullException.ThrowIfNull(entity);
        ArgumentNullException.ThrowIfNull(patch);

        EnsureNoUnknownFields(entity.Name, entity.Fields, entity.AllowRawFields, patch);
        EnsureNamedFieldsAreStorable(entity.Name, entity.Fields, patch);
        EnsureScalarsFitTheirType(entity.Name, entity.Fields, patch);
        // A patch may omit required fields. Only an explicit null or undefined value for one is
        // rejected.
        EnsureRequiredNotCleared(entity, patch);

        if (resolvePart is not null)
            ValidateNestedParts(entity.Fields, patch, resolvePart);
    }

    /// <summary>
    /// Validates an inline Part's body at write time against the Part's declared fields;
    /// <paramref name="resolvePart"/> resolves the Part definitions referenced by nested fields.
    /// </summary>
    public static void ValidatePartForCreate(
        SchemaPart part,
        IReadOnlyDictionary<string, object> body,
        Func<string, SchemaPart?> resolvePart)
    {
        ArgumentNullException.ThrowIfNull(part);
        ArgumentNullException.ThrowIfNull(body);
        ArgumentNullException.ThrowIfNull(resolvePart);

        // Parts are always closed to declared fields.
        EnsureNoUnknownFields(part.Name, part.Fields, false, body);
        // ref:"ent_*" fields inside a Part can only hold record ids.
        EnsureRelationsHoldIds(part.Name, part.Fields, body);
        ValidateNestedParts(part.Fields, body, resolvePart);
    }

    public static void ValidatePartForPatch(
        SchemaPart part,
        IReadOnlyDictionary<string, object> patch,
        Func<string, SchemaPart?> resolvePart)
    {
        ArgumentNullException.ThrowIfNull(part);
        ArgumentNullException.ThrowIfNull(patch);
        ArgumentNullException.ThrowIfNull(resolvePart);

        EnsureNoUnknownFields(part.Name, part.Fields, false, patch);
        EnsureRelationsHoldIds(part.Name, part.Fields, patch);
        ValidateNestedParts(part.Fields, patch, resolvePart);
    }

    /// <summary>
    /// Walks <paramref name="fields"/> for inline-typed fields (<c>ref</c> starts with
    /// <c>prt_</c>), resolves each through <paramref name="resolvePart"/>, and validates the body.
    /// A Part that doesn't resolve is skipped.
    /// </summary>
    private static void ValidateNestedParts(
        IReadOnlyList<FieldDefinition> fields,
        IReadOnlyDictionary<string, object> body,
        Func<string, SchemaPart?> resolvePart)
    {
        foreach (var f in fields.Where(IsInclusionField))
        {
            // An absent or null value is skipped, so a patch that leaves a Part alone does not
            // revalidate it.
            if (f.Ref is null || !body.TryGetValue(f.Name, out var raw) || raw is null)
                continue;

            var part = resolvePart(f.Ref);
            // A Part that does not resolve leaves its value unchecked rather than rejected.
            if (part is null)
                continue;

            // Elements that are not objects yield nothing, so a list of strings in a Part field
            // passes unchecked.
            foreach (var nested in NormalisePartBodies(raw))
            {
                EnsureNoUnknownFields(part.Name, part.Fields, false, nested);
                EnsureRelationsHoldIds(part.Name, part.Fields, nested);
                // Recursion follows only the nesting actually present in the body, so a Part that
                // refers to itself cannot loop.
                ValidateNestedParts(part.Fields, nested, resolvePart);
            }
        }
    }

    /// <summary>
    /// Rejects, with a 422, any relation-typed field (cardinality set with a
    /// <c>ref: ent_*</c>) whose supplied value isn't a record id (or a list of record ids) —
    /// an embedded object, for instance — and any <c>cardinality: one</c> relation given
    /// more than one id.
    /// </summary>
    private static void EnsureRelationsHoldIds(
        string ownerName,
        IReadOnlyList<FieldDefinition> fieldDefs,
        IReadOnlyDictionary<string, object> body)
    {
        var violations = new Dictionary<string, string[]>(StringComparer.Ordinal);
        foreach (var f in fieldDefs.Where(IsRelationField))
        {
            // Pending-delete relations and absent keys are skipped. An explicit null counts as
            // zero ids and is allowed.
            if (f.PendingDeleteAt is not null || !body.TryGetValue(f.Name, out var raw)) continue;
            var idCount = RelationIdCount(raw);
            if (idCount is null)
            {
                violations[f.Name] = ["Expected a record id, a list of record ids, or null."];
                continue;
            }
            // Cardinality is compared ignoring case. An empty list (0 ids) passes even for "one",
            // while ["a","b"] on a "one" relation is rejected.
            if (idCount > 1 && string.Equals(f.Cardinality, "one", StringComparison.OrdinalIgnoreCase))
                violations[f.Name] = ["Relation is cardinality:one — supply at most one child id."];
        }
        // Problems are gathered across all relation fields first, so a single error lists every
        // offending field.
        if (violations.Count == 0) return;
        throw new DomainException(
            UnprocessableStatusCode, "validation_failed", "Unprocessable entity",
            $"'{ownerName}' cannot hold the relation value(s) given for: {string.Join(", ", violations.Keys)}.",
            violations);
    }

    /// <summary>The number of ids a relation value carries — 0 (null/empty), 1 (a single
    /// string id), N (a list of strings), or <c>null</c> (not a record id at all — an
    /// embedded object, a non-string element).</summary>
    private static int? RelationIdCount(object raw) => raw switch
    {
        null => 0,
        string => 1,
        JsonElement e => e.ValueKind switch
        {
            JsonValueKind.Undefined or JsonValueKind.Null => 0,
            JsonValueKind.String => 1,
            JsonValueKind.Array => e.EnumerateArray().All(el => el.ValueKind == JsonValueKind.String) ? (int?)e.GetArrayLength() : null,
            _ => null,
        },
        System.Collections.IEnumerable en when en.Cast<object?>().All(x => x is string) => en.Cast<object?>().Count(),
        _ => null,
    };

    /// <summary>A relation field: cardinality set and its ref targets an entity
    /// (<c>ent_*</c>) — distinct from an inline Part (<c>prt_*</c>), which holds an
    /// embedded value, never a record id.</summary>
    private static bool IsRelationField(FieldDefinition f)
        => !string.IsNullOrEmpty(f.Cardinality) && (f.Ref?.StartsWith("ent_", StringComparison.Ordinal) ?? false);

    private static void EnsureNamedFieldsAreStorable(
        string ownerName,
        IReadOnlyList<FieldDefinition> fieldDefs,
        IReadOnlyDictionary<string, object> body)
    {
        // Every declared field present in the body must have a cardinality consistent with its type.
        foreach (var f in fieldDefs.Where(f => f.PendingDeleteAt is null))
        {
            // Only keys present in the body are checked, so a field definition whose cardinality
            // and type disagree fails only the writes that touch it.
            if (body.ContainsKey(f.Name))
                SchemaInputValidator.EnsureCardinalityMatchesType(
                    f.Type, f.Cardinality, f.Name, $"'{ownerName}'");
        }
    }

    /// <summary>Scalar (non-relation) declared fields must hold a value that fits their
    /// declared <c>type</c>; a value that cannot be parsed as that type is rejected up
    /// front rather than stored as-is.</summary>
    private static void EnsureScalarsFitTheirType(
        string ownerName,
        IReadOnlyList<FieldDefinition> fieldDefs,
        IReadOnlyDictionary<string, object> body)
    {
        var parseErrors = new Dictionary<string, string[]>(StringComparer.Ordinal);
        // Only fields with no cardinality count as scalars. Relation and Part fields are left to
        // their own checks.
        foreach (var f in fieldDefs.Where(f => f.PendingDeleteAt is null && string.IsNullOrEmpty(f.Cardinality)))
        {
            if (!body.TryGetValue(f.Name, out var raw)) continue;

            // A JSON number 42 becomes "42" and true becomes "true". An object or array sent to a
            // numeric field yields its raw text, which then fails to parse. Values that are
            // neither strings nor JsonElements become null and are not checked.
            var s = raw switch
            {
                string str => str,
                JsonElement e when e.ValueKind == JsonValueKind.String => e.GetString(),
                JsonElement e when e.ValueKind != JsonValueKind.Undefined && e.ValueKind != JsonValueKind.Null => e.GetRawText(),
                _ => null,
            };

            if (s is null) continue;

            try
            {
                // The parsed value is discarded; this step only proves the text parses.
                // Whitespace-only input parses to null and passes.
                ScalarText.ParseForWrite(f, s);
            }
            catch (Exception ex) when (ex is FormatException or OverflowException)
            {
                // The message repeats the submitted text.
                parseErrors[f.Name] = [$"'{s}' is not a valid {f.Type} value."];
            }
        }

        if (parseErrors.Count == 0) return;
        throw new DomainException(
            UnprocessableStatusCode, "validation_failed", "Unprocessable entity",
            $"'{ownerName}' cannot hold the value(s) given for: {string.Join(", ", parseErrors.Keys)}.",
            parseErrors);
    }

    private static bool IsInclusionField(FieldDefinition f)
        => !string.IsNullOrEmpty(f.Cardinality) && (f.Ref?.StartsWith("prt_", StringComparison.Ordinal) ?? false);

    /// <summary>Yields each element of a body value as a dictionary, whether the caller
    /// passed a single object or a list of objects.</summary>
    private static IEnumerable<IReadOnlyDictionary<string, object>> NormalisePartBodies(object? raw)
    {
        switch (raw)
        {
            case null:
                yield break;
            // Array elements that are not objects are dropped silently.
            case JsonElement el when el.ValueKind == JsonValueKind.Array:
                foreach (var item in el.EnumerateArray())
                    if (item.ValueKind == JsonValueKind.Object) yield return JsonElementToDict(item);
                yield break;
            case JsonElement el when el.ValueKind == JsonValueKind.Object:
                yield return JsonElementToDict(el);
                yield break;
            // Read-only dictionaries are matched first because Dictionary implements both
            // interfaces and can then be returned without copying. A value that only implements
            // IDictionary is copied.
            case IReadOnlyDictionary<string, object> ro:
                yield return ro; yield break;
            case IDictionary<string, object> d:
                yield return new Dictionary<string, object>(d); yield break;
            // This case must stay after the dictionary cases, since dictionaries are enumerable
            // too. A plain string lands here and yields nothing, because its chars match no
            // branch.
            case IEnumerable e:
                foreach (var item in e)
                {
                    if (item is IReadOnlyDictionary<string, object> ro2) yield return ro2;
                    else if (item is IDictionary<string, object> d2) yield return new Dictionary<string, object>(d2);
                    else if (item is JsonElement je && je.ValueKind == JsonValueKind.Object) yield return JsonElementToDict(je);
                }
                yield break;
        }
    }

    private static Dictionary<string, object> JsonElementToDict(System.Text.Json.JsonElement el)
    {
        var d = new Dictionary<string, object>(StringComparer.Ordinal);
        // A repeated JSON property keeps its last value.
        foreach (var p in el.EnumerateObject()) d[p.Name] = p.Value;
        return d;
    }

    private static void EnsureNoUnknownFields(
        string ownerName,
        IReadOnlyList<FieldDefinition> fieldDefs,
        bool allowRawFields,
        IReadOnlyDictionary<string, object> body)
    {
        // Names match ordinally, so "Email" does not match a declared "email".
        var declared = new HashSet<string>(
            fieldDefs.Where(f => f.PendingDeleteAt is null).Select(f => f.Name),
            StringComparer.Ordinal);

        // Pending-deletion names are no longer valid write targets, even on schemas that
        // accept raw fields.
        var softDeleted = new HashSet<string>(
            fieldDefs.Where(f => f.PendingDeleteAt is not null).Select(f => f.Name),
            StringComparer.Ordinal);

        var unknown = new List<string>();
        foreach (var key in body.Keys)
        {
            // Empty keys and reserved system names are skipped, so clients may echo id or the
            // timestamps back. Skipping empty keys also keeps key[0] in range in
            // EnsureRawKeyIsWriteSafe.
            if (string.IsNullOrEmpty(key) || IsReserved(key) || declared.Contains(key)) continue;

            // This is checked before allowRawFields, so a pending-delete name cannot return as a
            // raw field. A name that is also declared active was already accepted above.
            if (softDeleted.Contains(key))
            {
                unknown.Add(key);
            }
            else if (allowRawFields)
            {
                // Writes may use undeclared raw field names, but never a storage-managed or
                // structural one.
                EnsureRawKeyIsWriteSafe(ownerName, key);
            }
            else
            {
                unknown.Add(key);
            }
        }

        if (unknown.Count == 0) return;

        // Where an unknown name differs from a declared field only by letter case ("Email" on a
        // schema declaring "email"), report it exactly.
        var caseMatches = unknown
            .Select(k => (attempted: k, declared: FieldNameCaseSuggestion.For(fieldDefs, k)))
            .Where(p => p.declared is not null).ToList();
        var detail = $"'{ownerName}' does not declare the field(s): {string.Join(", ", unknown)}. "
            + (caseMatches.Count == 0 ? string.Empty
                : $"Case is the only difference for: {string.Join(", ", caseMatches.Select(p => $"'{p.attempted}' -> '{p.declared}'"))}. "
                  + "Field names are matched exactly, including case. ")
            + "Remove them or add them to the schema. (Reserved system fields id / created_at / "
            + "updated_at are managed automatically and need not be sent.)";

        var errors = unknown.ToDictionary(
            k => k,
            k => new[]
            {
                "Unknown field — not declared on this schema."
                + (FieldNameCaseSuggestion.For(fieldDefs, k) is { } suggestion ? FieldNameCaseSuggestion.Hint(suggestion) : string.Empty),
            },
            StringComparer.Ordinal);

        throw new DomainException(
            UnprocessableStatusCode,
            "unknown_field",
            "Unprocessable entity",
            detail,
            errors);
    }

    /// <summary>Rejects an undeclared raw key that names an element the storage layer owns,
    /// or that contains '.' or starts with '$'.</summary>
    private static void EnsureRawKeyIsWriteSafe(string ownerName, string key)
    {
        // These checks throw on the first bad raw key, without gathering the rest the way unknown
        // fields are gathered.
        if (SchemaIdentifier.IsStorageManagedField(key))
        {
            throw new DomainException(
                UnprocessableStatusCode,
                "validation_failed",
                "Unprocessable entity",
                $"The entity '{ownerName}' is schema-less for undeclared fields, but the key '{key}' names "
                + "an element the storage layer owns and stamps itself (record ownership, the schema pointer, and every '_'-prefixed internal). Accepting it from a request body would let the write overwrite a value the platform is responsible for. Choose another field name.",
                new Dictionary<string, string[]>(StringComparer.Ordinal)
                {
                    [key] = ["Reserved raw field name - the storage layer owns this element."],
                });
        }

        // key is non-empty here because the caller skips empty keys.
        if (key.Contains('.') || key[0] == '$')
        {
            throw new DomainException(
                UnprocessableStatusCode,
                "validation_failed",
                "Unprocessable entity",
                $"The entity '{ownerName}' is schema-less for undeclared fields, but the key '{key}' is not "
                + "a valid raw field name: it may not contain '.' or start with '$' (those are reserved by the storage layer's update syntax and behave differently on create vs. patch).",
                new Dictionary<string, string[]>(StringComparer.Ordinal)
                {
                    [key] = ["Invalid raw field name — '.' and a leading '$' are reserved."],
                });
        }
    }

    private static void EnsureRequiredPresent(TableDefinition entity, IReadOnlyDictionary<string, object> body)
    {
        var missing = new List<string>();
        foreach (var f in entity.Fields)
        {
            if (f.PendingDeleteAt is not null || !f.Required) continue;
            // A required field with a declared default may be omitted. Without a default, or when
            // the key is sent, it must carry a value (exact, case-sensitive key).
            var hasDeclaredDefault = !string.IsNullOrEmpty(f.Default);
            // A default only covers an omitted key. Sending null for a required field that has a
            // default is still reported as missing. A whitespace-only Default counts as declared.
            if (hasDeclaredDefault && !body.ContainsKey(f.Name)) continue;
            // Only null or a JSON null/undefined counts as absent. An empty string or an empty
            // list passes.
            if (body.TryGetValue(f.Name, out var v) && HasValue(v)) continue;
            missing.Add(f.Name);
        }

        ThrowMissing(entity, missing);
    }

    private static void EnsureRequiredNotCleared(TableDefinition entity, IReadOnlyDictionary<string, object> patch)
    {
        // Absent keys are fine in a patch; only an explicit null or undefined clears a required
        // field.
        ThrowMissing(entity, entity.Fields
            .Where(f => f.Required && f.PendingDeleteAt is null && patch.TryGetValue(f.Name, out var v) && !HasValue(v))
            .Select(f => f.Name).ToList());
    }

    private static void ThrowMissing(TableDefinition entity, List<string> missing)
    {
        if (missing.Count == 0) return;
        // Every missing field is reported together, each with the same message.
        var errors = missing.ToDictionary(k => k, _ => new[] { "Required field is missing." }, StringComparer.Ordinal);
        throw new DomainException(
            UnprocessableStatusCode, "missing_required_field", "Unprocessable entity",
            $"The entity '{entity.Name}' requires the field(s): {string.Join(", ", missing)}.", errors);
    }

    /// <summary>
    /// The timestamp names are matched ignoring case, so "Created_At" is reserved too.
    /// </summary>
    private static bool IsReserved(string name) =>
        SchemaIdentifier.IsReservedColumn(name)
        || name.Equals("created_at", StringComparison.OrdinalIgnoreCase)
        || name.Equals("updated_at", StringComparison.OrdinalIgnoreCase);

    private static bool HasValue(object? v)
        => v is not (null or JsonElement { ValueKind: JsonValueKind.Undefined or JsonValueKind.Null });
}
