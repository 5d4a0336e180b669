/*
 * Tests for three schema pieces. RecordDataValidator checks create and patch bodies against a
 * table and its inline parts, SchemaInputValidator checks submitted field definitions, and
 * SchemaWireIds assigns and backfills numeric field wire ids. Failures surface as DomainException,
 * whose Code, Status, Detail and per-field Errors the tests inspect. The fixtures are a small Hero
 * table, a Stats part, and Body, which turns JSON into the boxed JsonElement values the validators
 * receive.
 */
using System.Text.Json;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Schemas;
using VelbeTec.Platform.Domain.Schemas;

namespace VelbeTec.Platform.Tests.Library;

/// <summary>L2: schema input and record data are validated; field wire ids stay stable.</summary>
public class SchemaValidationTests
{
    /// <summary>
    /// Fields default to optional text with no cardinality, link target or default.
    /// </summary>
    static FieldDefinition F(string name, string type = "text", bool required = false, string? card = null, string? target = null, string? def = null)
        => new() { Name = name, Type = type, Required = required, Cardinality = card, Ref = target, Default = def };

    /// <summary>
    /// Reached only through Resolve for "prt_stats". owner is a single relation.
    /// </summary>
    static readonly SchemaPart Stats = new()
    {
        Name = "stats",
        Fields = [F("hp", "integer"), F("owner", "relation", card: "one", target: "ent_player")],
    };

    /// <summary>
    /// name is required, and rank is required with a default. stats inlines the Stats part, and old
    /// carries PendingDeleteAt, so bodies may not use it. raw sets AllowRawFields for the patch
    /// test.
    /// </summary>
    static TableDefinition Hero(bool raw = false) => new()
    {
        Name = "hero",
        AllowRawFields = raw,
        Fields =
        [
            F("name", required: true), F("level", "integer"), F("rank", required: true, def: "novice"),
            F("stats", "inclusion", card: "one", target: "prt_stats"),
            new FieldDefinition { Name = "old", PendingDeleteAt = DateTime.UtcNow },
        ],
    };

    /// <summary>
    /// Values stay JsonElement, boxed as object, rather than becoming CLR numbers or strings.
    /// </summary>
    static Dictionary<string, object> Body(string json)
        => JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json)!.ToDictionary(kv => kv.Key, kv => (object)kv.Value);

    /// <summary>
    /// Any other id resolves to null.
    /// </summary>
    static SchemaPart? Resolve(string id) => id == "prt_stats" ? Stats : null;

    [Fact]
    public void A_record_is_checked_against_its_entity_and_inline_part()
    {
        // This body passes. id and created_at are accepted alongside the schema fields, and the
        // integer hp accepts the string "12", while "seven" for level fails below.
        RecordDataValidator.ValidateForCreate(Hero(), Body("""
            {"id":"r1","created_at":"x","name":"Ayla","level":7,"stats":{"hp":"12","owner":"plr_1"}}
            """), Resolve);

        // Keys match case-sensitively, and the detail pairs the sent key with the declared field
        // name.
        var ex = Assert.Throws<DomainException>(() => RecordDataValidator.ValidateForCreate(Hero(), Body("""{"Name":"Ayla"}"""), Resolve));
        Assert.Equal(("unknown_field", 422), (ex.Code, ex.Status));
        Assert.Contains("'Name' -> 'name'", ex.Detail);
    }

    /// <summary>
    /// Each row gives a body, the expected code, and the field names expected as Errors keys.
    /// Explicit nulls count as missing even for rank, which has a default.
    /// </summary>
    [Theory]
    [InlineData("""{"name":"a","level":"seven"}""", "validation_failed", "level")]
    [InlineData("""{"name":null,"rank":null}""", "missing_required_field", "name,rank")]
    [InlineData("""{"name":"a","old":1}""", "unknown_field", "old")]
    [InlineData("""{"name":"a","stats":{"hp":1,"mana":2}}""", "unknown_field", "mana")]
    [InlineData("""{"name":"a","stats":[{"owner":["p1","p2"]}]}""", "validation_failed", "owner")]
    [InlineData("""{"name":"a","stats":{"owner":{"id":"p1"}}}""", "validation_failed", "owner")]
    public void Create_refuses_each_kind_of_bad_body(string json, string code, string fields)
    {
        var ex = Assert.Throws<DomainException>(() => RecordDataValidator.ValidateForCreate(Hero(), Body(json), Resolve));
        Assert.Equal(code, ex.Code);
        // The keys are sorted before comparing, so "name,rank" matches whatever order they are
        // reported in.
        Assert.Equal(fields.Split(','), ex.Errors!.Keys.Order());
    }

    [Fact]
    public void Patch_may_omit_required_fields_but_not_clear_them_and_raw_keys_stay_write_safe()
    {
        RecordDataValidator.ValidateForPatch(Hero(), Body("""{"level":8}"""));
        // Omitting name is fine in a patch, but an explicit null is refused as clearing a required
        // field.
        Assert.Equal("missing_required_field",
            Assert.Throws<DomainException>(() => RecordDataValidator.ValidateForPatch(Hero(), Body("""{"name":null}"""))).Code);

        RecordDataValidator.ValidateForPatch(Hero(raw: true), Body("""{"nickname":"x"}"""));
        // Even with raw fields on, a key containing a dot or starting with $ or _ is refused. The
        // dictionary is built directly because these keys need no JSON.
        foreach (var key in new[] { "a.b", "$set", "_schema" })
            Assert.Equal("validation_failed",
                Assert.Throws<DomainException>(() => RecordDataValidator.ValidateForPatch(Hero(raw: true), new Dictionary<string, object> { [key] = "x" })).Code);
        // A pending-delete name does not come back as a raw field.
        Assert.Equal("unknown_field",
            Assert.Throws<DomainException>(() => RecordDataValidator.ValidateForPatch(Hero(raw: true), Body("""{"old":1}"""))).Code);
    }

    /// <summary>
    /// reference and json refuse "many", and text refuses "one" but allows "many". relation needs a
    /// non-blank cardinality. A null code means nothing was thrown.
    /// </summary>
    [Theory]
    [InlineData("reference", "many", "cardinality_not_allowed")]
    [InlineData("relation", " ", "cardinality_required")]
    [InlineData("json", "many", "cardinality_not_allowed")]
    [InlineData("text", "one", "cardinality_not_allowed")]
    [InlineData("text", "many", null)]
    [InlineData("relation", "many", null)]
    public void Cardinality_must_match_the_field_type(string type, string cardinality, string? code)
    {
        // Record.Exception returns null when nothing is thrown, so the valid rows compare null
        // with null.
        var ex = Record.Exception(() => SchemaInputValidator.EnsureCardinalityMatchesType(type, cardinality, "f", "entity 'e'"));
        Assert.Equal(code, (ex as DomainException)?.Code);
    }

    [Fact]
    public void List_fields_refuse_constraints_and_defaults_and_field_names_may_not_collide()
    {
        // The first call is refused with 'primary' in its detail. In the second, a whitespace
        // default still counts as a declared default.
        Assert.Contains("declares 'primary'", Assert.Throws<DomainException>(() =>
            SchemaInputValidator.EnsureScalarListModifiersValid("text", "many", true, true, null, "tags", "entity 'e'")).Detail);
        Assert.Contains("declares a default", Assert.Throws<DomainException>(() =>
            SchemaInputValidator.EnsureScalarListModifiersValid("integer", "many", false, false, " ", "n", "entity 'e'")).Detail);
        // For an inclusion field, a whitespace target counts as missing.
        Assert.Throws<DomainException>(() => SchemaInputValidator.EnsureLinkTargetPresent("inclusion", " ", "p", "entity 'e'"));

        // "Max HP" and "max-hp" are reported as ambiguous, and the detail points at the later one,
        // fields[2].
        FieldInputDto[] fields = [new() { Name = "Max HP" }, new() { Name = "speed" }, new() { Name = "max-hp" }];
        var ex = Assert.Throws<DomainException>(() => SchemaInputValidator.EnsureFieldNamesValid(fields, "entity", "hero"));
        Assert.Equal("ambiguous_field_name", ex.Code);
        Assert.Contains("(fields[2])", ex.Detail);
        // "Owner-Id" is reserved in a part but allowed in an entity.
        Assert.Equal("reserved_field", Assert.Throws<DomainException>(() =>
            SchemaInputValidator.EnsureFieldNamesValid([new FieldInputDto { Name = "Owner-Id" }], "part", "stats")).Code);
        SchemaInputValidator.EnsureFieldNamesValid([new FieldInputDto { Name = "Owner-Id" }], "entity", "hero");
    }

    [Fact]
    public void Wire_ids_carry_over_by_id_then_by_name_of_the_same_type_and_never_repeat()
    {
        // Stored ids are: hp (id f1) has 1, name has 2, and mood has 7. The stored next counter is
        // 3.
        List<FieldDefinition> stored = [new() { Id = "f1", Name = "hp", Type = "integer", WireId = 1 }, new() { Name = "name", WireId = 2 }, new() { Name = "mood", WireId = 7 }];
        List<FieldDefinition> incoming =
        [
            new() { Id = "f1", Name = "health", Type = "integer" }, // renamed, same code: keeps 1
            new() { Name = "name" },                               // same name and type: keeps 2
            new() { Name = "mood", Type = "integer" },             // retyped: a fresh id
            new() { Name = "x", WireId = 9 }, new() { Name = "y", WireId = 9 }, // a repeated incoming id is minted anew
        ];
        // Here fresh ids start at 10, past the largest id in use (9), rather than at the counter
        // 3. mood gets 10, the repeated 9 on y gets 11, and 12 is returned as the next.
        var next = SchemaWireIds.Assign(incoming, stored, storedNextFieldWireId: 3);
        Assert.Equal([1, 2, 10, 9, 11], incoming.Select(f => f.WireId));
        Assert.Equal(12, next);
        // The stored list keeps its own ids.
        Assert.Equal(7, stored[2].WireId);

        Assert.True(SchemaWireIds.NeedsBackfill(stored, 7));
        // This list has a zero id and a repeated 4. The first 4 stays, the zero gets 5 and the
        // second 4 gets 6, so minting runs above the largest id 4 rather than from the counter 2.
        // 7 comes back as the next.
        List<FieldDefinition> gaps = [new() { WireId = 0 }, new() { WireId = 4 }, new() { WireId = 4 }];
        Assert.Equal(7, SchemaWireIds.Backfill(gaps, 2));
        Assert.Equal([5, 4, 6], gaps.Select(f => f.WireId));
    }
}
