using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Domain.Schemas;

namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// Pre-write validation for declarative schema inputs. Catches collisions that the
/// storage engine cannot represent (ADR-0016 A5) so the operator gets a clear
/// deterministic error instead of a half-propagated failure and an
/// <c>env_schema_drift</c> guard trip on every subsequent write. Currently covers
/// the <b>reserved-name</b> rule (ADR-0016 §4 / A5 round 4):
/// a <c>type: owner</c> field on a part lexically owns the part's
/// <c>owner_kind</c> identifier and a <c>type: owner</c> on an entity lexically
/// owns <c>owner_id</c>, so declaring a field whose lexical name slugs to one
/// of those names would propagate as a 500 and trip
/// <c>env_schema_drift</c> on the next write.
/// </summary>
public static class SchemaInputValidator
{
    /// <summary>
    /// Names reserved across both parts and entities (case-insensitive). The
    /// storage-owned identifiers (<c>Id</c> / <c>CreatedAt</c> / <c>UpdatedAt</c>)
    /// are unconditionally reserved on parts and entities alike — declared
    /// fields can no longer shadow them, so downstream code (read/projection
    /// paths, the generated <c>-- @entity</c>/<c>-- @part</c> block,
    /// idempotency carriers) can trust the storage-owned values.
    /// </summary>
    public static readonly IReadOnlySet<string> ReservedFieldNames =
        SchemaIdentifier.ReservedColumnNames;

    /// <summary>
    /// Additional names reserved on parts only (the part-record owner coordinates).
    /// Declaring one of these on a part is refused the same way.
    /// </summary>
    public static readonly IReadOnlySet<string> PartReservedFieldNames =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "owner_kind",
            "owner_id",
            "owner_field",
        };

    /// <summary>
    /// Closed set of declarable field types. Generator + provisioner both treat
    /// this as the universe — anything else is dropped silently at runtime and
    /// will be refused before the schema lands in source.
    /// </summary>
    /// <remarks>
    /// The <c>reference</c> / <c>relation</c> / <c>inclusion</c> types carry a
    /// lexical link target in <c>FieldInputDto.Target</c> (ADR-0016 §4 / A5),
    /// and a required <c>cardinality</c> (<c>one</c> / <c>many</c>) — together
    /// they match a storage kind; a link field with no
    /// cardinality matches no storage kind and would be accepted on write and
    /// never read back, so the two are enforced together
    /// (<see cref="EnsureCardinalityMatchesType"/>).
    /// </remarks>
    public static readonly IReadOnlySet<string> ValidFieldTypes =
        new HashSet<string>(StringComparer.Ordinal)
        {
            "text",
            "longtext",
            "integer",
            "decimal",
            "number",
            "boolean",
            "datetime",
            "date",
            "email",
            "url",
            "uuid",
            "json",
            "enum",
            "reference",
            "relation",
            "inclusion",
        };

    /// <summary>
    /// The three link-matching field types — the ones that carry a lexical
    /// <c>target</c> (ADR-0016 §4 / A5) and a required <c>cardinality</c>.
    /// </summary>
    public static readonly IReadOnlySet<string> LinkFieldTypes =
        new HashSet<string>(StringComparer.Ordinal)
        {
            "reference",
            "relation",
            "inclusion",
        };

    /// <summary>
    /// Declare fields whose names slug to a reserved name across ANY part or
    /// entity (ADR-0016 A7 round 4). <c>Id</c> / <c>CreatedAt</c> /
    /// <c>UpdatedAt</c> (case-insensitive) plus the part-owner coordinates
    /// <c>owner_kind</c> / <c>owner_id</c> / <c>owner_field</c> (case-insensitive,
    /// only on a part) are storage-owned columns in the generated provisioning
    /// DDL — declaring a field on input would lexically collide with the column
    /// and surface as a raw 500 + <c>env_schema_drift</c> on the next write that
    /// touches the owner coordinates. Refused at the application layer up-front
    /// instead of relying on the generator to skip silently.
    /// </summary>
    public static void EnsureNoReservedFieldNames(
        IReadOnlyList<FieldInputDto>? fields, string ownerKind, string? ownerName)
    {
        // An empty or absent list has nothing to collide with.
        if (fields is null || fields.Count == 0)
        {
            return;
        }

        // Any ownerKind other than "part", compared case-insensitively, gets only the shared
        // reserved set. The owner_* names are allowed on entities.
        var isPart = string.Equals(ownerKind, "part", StringComparison.OrdinalIgnoreCase);
        for (var i = 0; i < fields.Count; i++)
        {
            var field = fields[i];
            // Null entries and empty names are skipped, not refused, because there is no name to
            // slug. The index i keeps counting them, so fields[i] in the error points at the real
            // input position.
            if (field is null || string.IsNullOrEmpty(field.Name))
            {
                continue;
            }
            // The reserved-name and collision checks test column identifiers, so
            // they run against the SLUGGED name — the same transform the
            // generator applies — not the lexical one (ADR-0016 §4 /
            // schema-contract.md §3a). Compare slugged-vs-slugged or the two
            // diverge on any mixed-case / Unicode / hyphenated name.
            var slug = SchemaIdentifier.Slug(field.Name);
            // Both sets use OrdinalIgnoreCase, so the slug matches regardless of casing.
            var isReserved = ReservedFieldNames.Contains(slug)
                || (isPart && PartReservedFieldNames.Contains(slug));
            if (isReserved)
            {
                var ownerLabel = string.IsNullOrEmpty(ownerName)
                    ? ownerKind
                    : $"{ownerKind} '{ownerName}'";
                var reservedClause = isPart
                    ? "'Id', 'CreatedAt', 'UpdatedAt' (case-insensitive), 'owner_kind', 'owner_id', 'owner_field'"
                    : "'Id', 'CreatedAt', 'UpdatedAt' (case-insensitive)";
                throw DomainException.BadRequest(
                    "reserved_field",
                    $"Field '{field.Name}' on {ownerLabel} (fields[{i}]) normalizes to '{slug}', a name reserved "
                    + $"for an auto-managed system column ({reservedClause}). Declaring it on input (or any name "
                    + "that slugs to one) collides with that column. Rename or remove this field. See schema-contract.md §3a.");
            }
        }
    }

    /// <summary>
    /// Convenience wrapper: iterate every part and entity slot of a
    /// <see cref="SchemaInputDto"/> and refuse on the first reserved name.
    /// </summary>
    public static void EnsureNoReservedFieldNames(SchemaInputDto input)
    {
        // The wrappers stop at the first refusal. Parts are checked before entities, so a bad part
        // is reported even when an entity is also bad.
        ArgumentNullException.ThrowIfNull(input);
        foreach (var part in input.Parts)
        {
            EnsureNoReservedFieldNames(part.Fields, "part", part.Name);
        }

        foreach (var entity in input.Entities)
        {
            EnsureNoReservedFieldNames(entity.Fields, "entity", entity.Name);
        }
    }

    /// <summary>
    /// Fail-fast gate on every per-owner field-name rule (ADR-0016 A7 rounds
    /// 4–5): the reserved-name refusal plus the collision refusal. Named for
    /// what it enforces, so a call site can never name one check and run the
    /// other; the underlying checks stay independently callable for the tests
    /// that pin each one.
    /// </summary>
    public static void EnsureFieldNamesValid(
        IReadOnlyList<FieldInputDto>? fields, string ownerKind, string? ownerName)
    {
        // Reserved names are checked first. A field that is both reserved and a duplicate is
        // reported as reserved_field.
        EnsureNoReservedFieldNames(fields, ownerKind, ownerName);
        EnsureNoCollidingFieldNames(fields, ownerKind, ownerName);
    }

    /// <summary>
    /// Convenience wrapper: <see cref="EnsureFieldNamesValid(IReadOnlyList{FieldInputDto}?, string, string?)"/>
    /// applied to every part and entity slot of a <see cref="SchemaInputDto"/>.
    /// </summary>
    public static void EnsureFieldNamesValid(SchemaInputDto input)
    {
        ArgumentNullException.ThrowIfNull(input);
        foreach (var part in input.Parts)
        {
            EnsureFieldNamesValid(part.Fields, "part", part.Name);
        }

        foreach (var entity in input.Entities)
        {
            EnsureFieldNamesValid(entity.Fields, "entity", entity.Name);
        }
    }

    /// <summary>
    /// Refuse a field whose <c>Type</c> string is not in
    /// <see cref="ValidFieldTypes"/> (ADR-0016 A5) — the same fail-early
    /// boundary the input check uses, run on the CLI's decoded overview. An
    /// unrecognised type is silently dropped at read/write matching, so without
    /// this the CLI path would report the same schema valid that the JSON path
    /// refuses.
    /// </summary>
    public static void EnsureFieldTypesValid(
        IReadOnlyList<FieldInputDto>? fields, string ownerKind, string? ownerName)
    {
        // A null list is skipped, and an empty list simply never enters the loop.
        if (fields is null)
        {
            return;
        }
        var label = string.IsNullOrEmpty(ownerName)
            ? ownerKind
            : $"{ownerKind} '{ownerName}'";
        foreach (var field in fields)
        {
            // The type check runs before the list-modifier check. An unknown type is reported as
            // invalid_field_type, not as a modifier problem on a type that will never be stored.
            EnsureFieldTypeStringValid(field.Type.ToWire(), field.Cardinality?.ToWire(), field.Target, field.Name, label);
            EnsureScalarListModifiersValid(
                field.Type.ToWire(), field.Cardinality?.ToWire(), field.Unique ?? false,
                field.Primary ?? false, field.Default, field.Name, label);
        }
    }

    /// <summary>
    /// Refuse <c>unique</c>, <c>primary</c>, or a <c>default</c> on a list field
    /// (ADR-0016). All three would be accepted by the metadata and carried
    /// inertly into the snapshot: a backing view cannot index an array as a
    /// scalar, <c>ReadWriteService</c> never consults a third-party store, and
    /// the default is parsed as a single value and cannot become a list — so
    /// each reads as configured while enforcing nothing. Only list fields of
    /// a non-link type are checked; what is valid on them is the type's
    /// business.
    /// </summary>
    /// <remarks>
    /// The cardinality is the wire string, because that is all the CLI overview
    /// decoder produces; <paramref name="unique"/> / <paramref name="primary"/>
    /// / <paramref name="defaultValue"/> are already plain on both paths.
    /// </remarks>
    public static void EnsureScalarListModifiersValid(
        string? type, string? cardinality, bool unique, bool primary,
        string? defaultValue, string? fieldName, string label)
    {
        // A missing type is left to the type check, which also returns silently on it. This method
        // reports nothing then.
        if (string.IsNullOrWhiteSpace(type))
        {
            return;
        }
        // A link field's cardinality IS the link arity (one-to-one / one-to-many):
        // `unique` / a default on it carry no list meaning, and runtime link
        // validation does not key off them, so they stay an accepted modifier
        // there.
        if (LinkFieldTypes.Contains(type))
        {
            return;
        }
        // Only the exact string "many" marks a list here. A scalar declaring "one" passes this
        // method untouched, because EnsureCardinalityMatchesType refuses it on the paths that call
        // both.
        if (!string.Equals(cardinality, "many", StringComparison.Ordinal))
        {
            return;
        }
        // When both flags are set, the message names primary.
        if (unique || primary)
        {
            var declared = primary ? "primary" : "unique";
            throw DomainException.BadRequest(
                "cardinality_not_allowed",
                $"Field '{fieldName}' on {label} is a list of '{type}' and declares '{declared}'. A uniqueness "
                + "constraint over a list does not mean what it reads like: the storage engine indexes every element separately, so it would forbid two rows from sharing any single element rather than forbidding two identical lists. "
                + $"A list is also not addressable as a natural key. Declare the '{declared}' constraint on a single-valued field instead.");
        }
        // Any non-empty default is refused, including whitespace, since only null and "" are
        // treated as absent.
        if (!string.IsNullOrEmpty(defaultValue))
        {
            throw DomainException.BadRequest(
                "cardinality_not_allowed",
                $"Field '{fieldName}' on {label} is a list of '{type}' and declares a default. A default is "
                + "parsed as a single value of the field's type, so it cannot produce a list, and accepting it would store nothing while looking configured. "
                + "Omit the default and write the list explicitly; an omitted list reads back as null.");
        }
    }

    /// <summary>
    /// Refuse a type string outside <see cref="ValidFieldTypes"/>, then apply the
    /// cardinality and link-target rules to a recognised one.
    /// </summary>
    private static void EnsureFieldTypeStringValid(
        string? type, string? cardinality, string? target, string? fieldName, string label)
    {
        // A blank type is not refused here. Only a non-blank string outside the closed set throws.
        if (string.IsNullOrWhiteSpace(type))
        {
            return;
        }
        if (!ValidFieldTypes.Contains(type))
        {
            // The accepted types are sorted because HashSet enumeration order is unspecified.
            // Sorting keeps the error text deterministic.
            var accepted = string.Join(", ", ValidFieldTypes.OrderBy(t => t, StringComparer.Ordinal));
            throw DomainException.BadRequest(
                "invalid_field_type",
                $"Field '{fieldName}' on {label} has type '{type}', which is not a valid field type. "
                + $"Accepted types: {accepted}. "
                + "(An unrecognised type cannot be stored — its values would be silently dropped.)");
        }
        // Cardinality is checked before target, so a link field missing both reports
        // cardinality_required first.
        EnsureCardinalityMatchesType(type, cardinality, fieldName, label);
        EnsureLinkTargetPresent(type, target, fieldName, label);
    }

    /// <summary>
    /// A link field must declare a target — a reference or relation names an
    /// <b>entity</b>, an inclusion names a <b>part</b> (ADR-0016 §4 / A5).
    /// </summary>
    /// <remarks>
    /// Named <i>present</i>, not resolved: only the presence of a target is
    /// checked here, not whether it names an existing entity or part.
    /// </remarks>
    public static void EnsureLinkTargetPresent(
        string? type, string? target, string? fieldName, string label)
    {
        if (string.IsNullOrWhiteSpace(type))
        {
            return;
        }
        // A non-link type needs no target, so any target sent on a scalar is not examined.
        if (!LinkFieldTypes.Contains(type))
        {
            return;
        }
        // A whitespace-only target counts as absent and is refused.
        if (!string.IsNullOrWhiteSpace(target))
        {
            return;
        }
        throw DomainException.BadRequest(
            "link_target_required",
            $"Field '{fieldName}' on {label} has type '{type}' but declares no 'target'. It is "
            + "mandatory on reference / relation / inclusion fields: name the entity (reference, relation) or the part (inclusion) the field points at. "
            + "(A link field with no target matches no storage kind — its values would be accepted on write and never read back. "
            + "On an update the target must be re-sent: omitting it is a request to clear it, not to keep it.)");
    }

    /// <summary>
    /// A link field's <b>cardinality</b> is the storage-kind discriminator
    /// (ADR-0016 §4 / schema-contract.md): link field names are shared across
    /// all owners of the same owner-type, so a link field with no cardinality
    /// matches no declared storage kind and would be accepted on write and
    /// never read back — silent data loss. So a link-targeted field must
    /// declare a cardinality.
    /// </summary>
    /// <remarks>
    /// And a scalar may declare a cardinality only as a <b>list</b> of that
    /// scalar. A single value needs no cardinality at all, so <c>one</c> on a
    /// scalar is a second spelling of the plain type — a distinct
    /// metadata-version, manifest, and document key for an identical storage
    /// shape (it keys the physical index by the stored string rather than by
    /// its meaning) — and is refused like any other redundant modifier. The
    /// cross product stays closed: <c>one</c> means exactly "a reference" (for
    /// a link type) and nothing anywhere else.
    /// </remarks>
    public static void EnsureCardinalityMatchesType(
        string? type, string? cardinality, string? fieldName, string label)
    {
        if (string.IsNullOrWhiteSpace(type))
        {
            return;
        }
        var isLink = LinkFieldTypes.Contains(type);
        var hasCardinality = !string.IsNullOrWhiteSpace(cardinality);
        // A whitespace-only cardinality counts as absent.
        if (isLink && !hasCardinality)
        {
            throw DomainException.BadRequest(
                "cardinality_required",
                $"Field '{fieldName}' on {label} has type '{type}' but declares no 'cardinality'. "
                + "It is mandatory on reference / relation / inclusion fields: set 'one' or 'many'. "
                + "(A link field with no cardinality matches no storage kind — its values would be accepted on write and never read back.)");
        }
        if (!isLink && hasCardinality)
        {
            // A `json` field already stores an arbitrary array, so any
            // cardinality over it adds no distinct storage shape. Say so in the
            // message instead of rejecting with the generic scalar text.
            if (string.Equals(type, "json", StringComparison.Ordinal))
            {
                throw DomainException.BadRequest(
                    "cardinality_not_allowed",
                    $"Field '{fieldName}' on {label} has type 'json' and declares 'cardinality' "
                    + $"'{cardinality}'. A json field already stores an arbitrary array, so a list of json "
                    + "adds no distinct storage shape — drop the cardinality, or declare the element type the list actually holds.");
            }
            // At this point the type is a non-json scalar with a cardinality, and only "many"
            // survives.
            if (!string.Equals(cardinality, "many", StringComparison.Ordinal))
            {
                throw DomainException.BadRequest(
                    "cardinality_not_allowed",
                    $"Field '{fieldName}' on {label} has type '{type}' and declares 'cardinality' "
                    + $"'{cardinality}'. On a scalar type only 'many' is meaningful — it declares a list of "
                    + "that scalar. A single value needs no cardinality at all, so 'one' would be a second spelling of the plain type and is refused.");
            }
        }
        // Only a reference reaches this with a cardinality, because a link with none already threw
        // at the required check above. So a reference must say exactly "one", while relation and
        // inclusion accept either "one" or "many".
        if (string.Equals(type, "reference", StringComparison.Ordinal)
            && !string.Equals(cardinality, "one", StringComparison.Ordinal))
        {
            throw DomainException.BadRequest(
                "cardinality_not_allowed",
                $"Field '{fieldName}' on {label} has type 'reference' and cardinality '{cardinality}'. "
                + "A reference is single-valued: use cardinality 'one', or declare the field as a 'relation' if it should hold many.");
        }
    }

    /// <summary>
    /// Refuse an unrecognised field type on every part and entity slot of a
    /// <see cref="SchemaInputDto"/> (see <see cref="ValidFieldTypes"/>).
    /// </summary>
    public static void EnsureFieldTypesValid(SchemaInputDto input)
    {
        ArgumentNullException.ThrowIfNull(input);
        foreach (var part in input.Parts)
        {
            EnsureFieldTypesValid(part.Fields, "part", part.Name);
        }

        foreach (var entity in input.Entities)
        {
            EnsureFieldTypesValid(entity.Fields, "entity", entity.Name);
        }
    }

    /// <summary>
    /// Refuse an unrecognised field type on every part and entity field of a
    /// <see cref="SchemaOverviewDto"/> — the CLI decode path runs the same
    /// fail-early validation as the JSON input path (see
    /// <see cref="ValidFieldTypes"/>).
    /// </summary>
    public static void EnsureFieldTypesValid(SchemaOverviewDto target)
    {
        ArgumentNullException.ThrowIfNull(target);
        foreach (var part in target.Parts)
        {
            foreach (var field in part.Fields)
            {
                // The overview already carries wire strings and plain bools, so no ToWire
                // conversion or null-coalescing is needed. The label always quotes the name, even
                // when it is empty.
                EnsureFieldTypeStringValid(field.Type, field.Cardinality, field.Target, field.Name, $"part '{part.Name}'");
                EnsureScalarListModifiersValid(
                    field.Type, field.Cardinality, field.Unique, field.Primary,
                    field.Default, field.Name, $"part '{part.Name}'");
            }
        }
        foreach (var entity in target.Entities)
        {
            foreach (var field in entity.Fields)
            {
                EnsureFieldTypeStringValid(field.Type, field.Cardinality, field.Target, field.Name, $"entity '{entity.Name}'");
                EnsureScalarListModifiersValid(
                    field.Type, field.Cardinality, field.Unique, field.Primary,
                    field.Default, field.Name, $"entity '{entity.Name}'");
            }
        }
    }

    /// <summary>
    /// Refuse ownership / visibility metadata on an <b>entity</b> slot that the
    /// declarative v1 cannot honour (ADR-0016 §3). Called from every write surface
    /// that accepts an entity declaration: token-gated
    /// (<c>POST /v1/admin/environments/{slug}/schema</c>) and declarative
    /// ENV2 §3 (<c>PUT /v1/admin/environments/{slug}/desired-state</c>).
    /// </summary>
    /// <remarks>
    /// Three refusal codes, all surfaced as deterministic 400s at parse time:
    /// <list type="bullet">
    ///   <item><c>on_player_delete_required</c> — <c>owned_by: player</c> without
    ///     <c>on_player_delete</c>.</item>
    ///   <item><c>on_player_delete_invalid</c> — <c>on_player_delete</c> is set
    ///     but not one of the three accepted policy strings.</item>
    ///   <item><c>reserved_field_on_player_merge</c> — <c>on_player_merge</c>
    ///     was supplied on input. ADR-0016 leaves merge behaviour unspecified
    ///     (Open Question 2); declaring a value would silently lie about
    ///     behaviour, so the field is refused outright until a future ADR
    ///     specifies it.</item>
    /// </list>
    /// Faults belong at parse time: ADR-0016 §3 makes
    /// <c>on_player_delete</c> mandatory on player-owned entities precisely so an
    /// unhandled cascade fault cannot happen at runtime. The player-delete
    /// coordinator (ADR-0016 §7) still walks the catalogue and supports the
    /// three accepted policies; this validator is the pre-write gate that keeps
    /// the catalogue well-formed.
    /// </remarks>
    public static void EnsureOwnershipValid(
        string? ownedBy, string? read, string? onPlayerDelete,
        string? onPlayerMerge, string? entityName)
    {
        var label = string.IsNullOrEmpty(entityName) ? "entity" : $"entity '{entityName}'";

        // Merge is refused before owned_by is looked at, so it is rejected on every ownership
        // mode, not just on player-owned entities.
        if (!string.IsNullOrWhiteSpace(onPlayerMerge))
        {
            throw DomainException.BadRequest(
                "reserved_field_on_player_merge",
                $"'on_player_merge' on {label} is reserved for a future ADR and cannot be declared yet (ADR-0016 §3). "
                + "Remove it. Player-identity merge does not re-key owned records in v1.");
        }

        // Blank and whitespace-only owned_by both become null, so they behave like an entity with
        // no owner mode.
        var normalisedOwnedBy = string.IsNullOrWhiteSpace(ownedBy)
            ? null
            : ownedBy.Trim().ToLowerInvariant();

        // Read is validated before the owned_by early return, but only when owned_by is player. On
        // any other mode a bad 'read' value is silently ignored, not refused.
        if (normalisedOwnedBy == "player" && !string.IsNullOrWhiteSpace(read))
        {
            // 'read' is an ADR-0016 dimension, NOT an OwnedBy value — validated
            // only on player-owned entities; on the other modes there is no owner
            // to gate public reads by, so it is ignored there.
            var normalisedRead = read.Trim().ToLowerInvariant();
            if (!ValidReadAccess.Contains(normalisedRead))
            {
                throw DomainException.BadRequest(
                    "bad_request",
                    $"'read' on {label} is '{read}', which is not a valid read policy. "
                    + "Accepted values: 'owner', 'public' (ADR-0016 §2).");
            }
        }

        // Everything below applies only to player-owned entities. The other modes end after the
        // merge and read checks.
        if (normalisedOwnedBy != "player")
        {
            return;
        }

        // Whitespace-only counts as missing, so it reports required rather than invalid.
        if (string.IsNullOrWhiteSpace(onPlayerDelete))
        {
            throw DomainException.BadRequest(
                "on_player_delete_required",
                $"{label} is 'owned_by: player' but does not declare 'on_player_delete'. "
                + "This is mandatory on player-owned entities (ADR-0016 §3). "
                + "Set one of: 'cascade-delete', 'restrict', 'anonymise'.");
        }

        // Input is trimmed and lowercased before the ordinal set lookup. For example, " Restrict "
        // is accepted as "restrict". The error message still quotes the raw value.
        var normalisedPolicy = onPlayerDelete.Trim().ToLowerInvariant();
        if (!ValidOnPlayerDelete.Contains(normalisedPolicy))
        {
            throw DomainException.BadRequest(
                "on_player_delete_invalid",
                $"'on_player_delete' on {label} is '{onPlayerDelete}', which is not an accepted policy. "
                + "Accepted values: 'cascade-delete', 'restrict', 'anonymise'. "
                + "('set-null' is not offered — the owner_player_id column is NOT NULL; "
                + "use 'anonymise' to keep the rows under a tombstone owner.)");
        }
    }

    /// <summary>
    /// Convenience wrapper: iterate every entity slot of a
    /// <see cref="SchemaInputDto"/> and refuse on the first invalid
    /// ownership or singleton declaration. Parts carry data ownership but not
    /// player ownership, so they are skipped.
    /// </summary>
    public static void EnsureOwnershipValid(SchemaInputDto input)
    {
        ArgumentNullException.ThrowIfNull(input);
        foreach (var entity in input.Entities)
        {
            // Ownership runs before the singleton rules. A singleton that is also player-owned but
            // lacks on_player_delete reports on_player_delete_required, not
            // singleton_player_owned.
            EnsureOwnershipValid(
                entity.OwnedBy?.ToWire(),
                entity.Read?.ToWire(),
                entity.OnPlayerDelete?.ToWire(),
                entity.OnPlayerMerge,
                entity.Name);
            EnsureSingletonValid(
                entity.Singleton ?? false,
                entity.OwnedBy?.ToWire(),
                SingletonFields(entity.Fields),
                entity.Name);
        }
    }

    /// <summary>
    /// Refuse ownership metadata on every entity slot of a decoded CLI
    /// <see cref="SchemaOverviewDto"/> — the CLI decode path runs the same
    /// fail-early validation as the JSON write path.
    /// </summary>
    public static void EnsureOwnershipValid(SchemaOverviewDto target)
    {
        ArgumentNullException.ThrowIfNull(target);
        foreach (var entity in target.Entities)
        {
            EnsureOwnershipValid(
                entity.OwnedBy, entity.Read, entity.OnPlayerDelete,
                entity.OnPlayerMerge, entity.Name);
            EnsureSingletonValid(
                entity.Singleton, entity.OwnedBy,
                entity.Fields.Select(f => new SingletonFieldShape(
                    f.Name, f.Type, f.Cardinality, f.Required, f.Primary, f.Default)),
                entity.Name);
        }
    }

    /// <summary>The slimmed field shape the singleton rules need, projected from
    /// either codec (the CLI overview and the JSON input carry the same data).</summary>
    public sealed record SingletonFieldShape(
        string Name,
        string Type,
        string? Cardinality,
        bool Required,
        bool Primary,
        string? Default);

    /// <summary>
    /// Null fields yield an empty sequence. A Required or Primary left unset is treated as false,
    /// so such a field never needs a default.
    /// </summary>
    public static IEnumerable<SingletonFieldShape> SingletonFields(
        IEnumerable<FieldInputDto>? fields) =>
        (fields ?? Array.Empty<FieldInputDto>()).Select(f => new SingletonFieldShape(
            f.Name, f.Type.ToWire(), f.Cardinality?.ToWire(),
            f.Required ?? false, f.Primary ?? false, f.Default));

    /// <summary>
    /// The singleton rules (ADR-0016): a singleton row is created on first read
    /// from the field defaults alone, so every required or primary single-valued
    /// non-link field needs a default, a required list is refused (lists cannot
    /// carry a default), and a singleton must not also be
    /// <c>owned_by: player</c> (one project-wide row vs one row per player).
    /// </summary>
    /// <remarks>
    /// Link fields are exempt from the default rules.
    /// </remarks>
    public static void EnsureSingletonValid(
        bool singleton, string? ownedBy,
        IEnumerable<SingletonFieldShape> fields, string? entityName)
    {
        // Non-singletons skip every rule here, including the player-ownership conflict.
        if (!singleton)
        {
            return;
        }
        var label = string.IsNullOrEmpty(entityName) ? "entity" : $"entity '{entityName}'";

        // Trimmed, case-insensitive match. This lines up with the normalization in
        // EnsureOwnershipValid, so " Player " is caught here too.
        if (string.Equals(ownedBy?.Trim(), "player", StringComparison.OrdinalIgnoreCase))
        {
            throw DomainException.BadRequest(
                "singleton_player_owned",
                $"{label} is declared both 'singleton: true' and 'owned_by: player'. "
                + "A singleton is one row for the whole project and environment, while a player-owned entity holds rows per player, so the pair has no meaning. "
                + "Drop 'singleton' to keep one row per player, or drop 'owned_by' to keep one shared row.");
        }

        foreach (var field in fields)
        {
            // A field with no type, or with a link type, is skipped entirely, so neither default
            // rule applies to it.
            if (string.IsNullOrWhiteSpace(field.Type) || LinkFieldTypes.Contains(field.Type))
            {
                continue;
            }
            // Ordinal match on "many". A field whose cardinality is absent is treated as
            // single-valued and falls to the default rule below.
            var isList = string.Equals(field.Cardinality, "many", StringComparison.Ordinal);
            if (isList && field.Required)
            {
                throw DomainException.BadRequest(
                    "singleton_field_needs_default",
                    $"Field '{field.Name}' on singleton {label} is a required list. A singleton's row is created "
                    + "on its first read from the field defaults alone, and a list cannot carry a default, so that row could never be written. Make the field optional.");
            }
            // A primary field needs a default even when it is not marked required. The message
            // names "primary" whenever Primary is set.
            if (!isList
                && (field.Required || field.Primary)
                && string.IsNullOrEmpty(field.Default))
            {
                throw DomainException.BadRequest(
                    "singleton_field_needs_default",
                    $"Field '{field.Name}' on singleton {label} is {(field.Primary ? "primary" : "required")} but has "
                    + "no default. A singleton's row is created on its first read from the field defaults alone, so every required field needs one. Give the field a default, or make it optional.");
            }
        }
    }

    /// <summary>
    /// Refuse an overview whose field names would collide on the slugged column.
    /// Delegates to <see cref="EnsureFieldNamesValid(IReadOnlyList{FieldInputDto}?, string, string?)"/>
    /// — same check the JSON write surfaces use, applied to the decoded CLI
    /// <see cref="SchemaOverviewDto"/>.
    /// </summary>
    public static void EnsureFieldNamesValid(SchemaOverviewDto target)
    {
        // Only Name is copied, because the reserved-name and collision checks read nothing else
        // from a field.
        static IReadOnlyList<FieldInputDto> ToInputs(IReadOnlyList<FieldDto> fields) =>
            fields.Select(f => new FieldInputDto { Name = f.Name }).ToList();

        ArgumentNullException.ThrowIfNull(target);
        foreach (var part in target.Parts)
        {
            EnsureFieldNamesValid(ToInputs(part.Fields), "part", part.Name);
        }
        foreach (var entity in target.Entities)
        {
            EnsureFieldNamesValid(ToInputs(entity.Fields), "entity", entity.Name);
        }
    }

    /// <summary>
    /// Fail early when two fields within the same part/entity slugify to the
    /// same column identifier (ADR-0016 A7) — runs before the write and the
    /// drift check so the Admin UI shows the cause directly.
    /// </summary>
    public static void EnsureNoCollidingFieldNames(
        IReadOnlyList<FieldInputDto>? fields, string ownerKind, string? ownerName)
    {
        // With no fields, no two can collide.
        if (fields is null || fields.Count == 0)
        {
            return;
        }

        // The dictionary maps a slug to the first lexical name that produced it. Per the
        // normalization in the message, "Max HP" then "max-hp" both map to "max_hp", and the error
        // names both. Ordinal comparison is enough because slugs are already lowercased.
        var seen = new Dictionary<string, string>(StringComparer.Ordinal);
        for (var i = 0; i < fields.Count; i++)
        {
            var field = fields[i];
            // Unnamed or null entries are skipped without advancing anything else. The loop index
            // still counts them, so fields[i] in the message matches the caller's position.
            if (field is null || string.IsNullOrEmpty(field.Name))
            {
                continue;
            }
            var slug = SchemaIdentifier.Slug(field.Name);
            if (seen.TryGetValue(slug, out var priorName))
            {
                var ownerLabel = string.IsNullOrEmpty(ownerName)
                    ? ownerKind
                    : $"{ownerKind} '{ownerName}'";
                throw DomainException.BadRequest(
                    "ambiguous_field_name",
                    $"Fields '{priorName}' and '{field.Name}' on {ownerLabel} (fields[{i}]) both map to the "
                    + $"same column identifier '{slug}'. Field names must stay distinct after normalization "
                    + $"(lowercased, each run of non-alphanumeric characters collapsed to '_'). Rename one of them. See schema-contract.md §3a.");
            }
            // Reached only for a slug not yet seen, so the stored name is always the earliest
            // field with that slug.
            seen[slug] = field.Name;
        }
    }

    /// <summary>
    /// The closed set of accepted <c>on_player_delete</c> policies (ADR-0016
    /// A5 / v1 vocabulary). <c>set-null</c> is not offered because the
    /// v1 player-owned table materialises <c>owner_player_id</c> as a NOT
    /// NULL anchor — clearing it to null would violate invariant #2.
    /// </summary>
    public static readonly IReadOnlySet<string> ValidOnPlayerDelete =
        new HashSet<string>(StringComparer.Ordinal)
        {
            "cascade-delete",
            "restrict",
            "anonymise",
        };

    /// <summary>
    /// The closed set of accepted entity <c>Read</c> access policies
    /// (ADR-0016 §2) — an independent dimension, honoured only on
    /// <c>owned_by: player</c> entities.
    /// </summary>
    public static readonly IReadOnlySet<string> ValidReadAccess =
        new HashSet<string>(StringComparer.Ordinal) { "owner", "public" };
}
