/*
 * Exercises the manifest reader, the cron parser, the csproj package-reference resolver and the
 * deploy tag and function slug rules through their static entry points. Each test feeds literal
 * input and checks either the parsed value or the error text. Because the assertions match message
 * prefixes, those prefixes are part of what these rules must keep producing. Cron occurrences are
 * checked as the times returned for a given time zone.
 */
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.FunctionBuild;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Domain.Functions;

namespace VelbeTec.Platform.Tests.Library;

/// <summary>L1: a function's platform.json is read and checked.</summary>
public class ManifestTests
{
    [Fact]
    public void Parse_accepts_a_valid_manifest_and_rejects_one_without_a_kind()
    {
        // A complete manifest parses, and only the name is checked here.
        var m = PlatformManifestReader.Parse("""
            {"name":"match-score","kind":"cloud_function","language":"csharp","entry":"Game.Score",
             "sdk_version":"1.0.0","description":"scores","triggers":[{"type":"http"}]}
            """);
        Assert.Equal("match-score", m.Name);

        // Leaving out kind is a validation error, not a default.
        var ex = Assert.Throws<ManifestValidationException>(() => PlatformManifestReader.Parse("""
            {"name":"match-score","language":"csharp","entry":"Game.Score","sdk_version":"1.0.0","description":"x"}
            """));
        Assert.Contains(ex.Errors, e => e.StartsWith("kind must be one of"));
    }

    [Fact]
    public void Parse_reports_every_broken_trigger_scaling_and_reserved_name_rule_at_once()
    {
        // One manifest breaks many rules at once, and the parser must gather every error into a
        // single exception instead of stopping at the first. The data trigger also counts against
        // the game_server kind.
        var ex = Assert.Throws<ManifestValidationException>(() => PlatformManifestReader.Parse("""
            {"name":"my--fn","kind":"game_server","language":"csharp","entry":"","sdk_version":"1","description":"x",
             "execute":{"Client":true,"server":"yes"},
             "scaling":{"min_replicas":3,"max_replicas":2},
             "triggers":[{"type":"scheduled","cron":"*/0 * * * *","timezone":"Mars/Olympus","timeout_s":0},
                         {"type":"data","entity":"","fields":["a","a"],"ops":[]},
                         {"type":"carrier-pigeon"}]}
            """));
        // Only prefixes are matched, so the wording after each prefix may change. The cron entry
        // shows the failing field and step value nested inside the trigger's message.
        string[] expected =
        [
            "name (slug)", "entry is required", "execute.Client is not", "execute.server must be a boolean",
            "scaling.min_replicas must be <=", "triggers[0].cron is invalid (minute: invalid step '0')",
            "triggers[0].timezone 'Mars/Olympus'", "triggers[0].timeout_s", "triggers[1].entity is required",
            "triggers[1].fields names a field more than once", "triggers[1].ops may not be empty",
            "triggers[2].type must be one of", "a data trigger is only supported on a cloud_function",
        ];
        foreach (var start in expected)
            Assert.Contains(ex.Errors, e => e.StartsWith(start, StringComparison.Ordinal));
        // A deploy request without a kind allows the data trigger, a game_server one refuses it.
        var data = new List<ManifestTrigger> { new("data", Entity: "players") };
        // With a null kind the data trigger passes. Passing game_server as the third argument
        // turns the same binding into a failure.
        PlatformManifestReader.ValidateDeployRequestBindings(data, null);
        Assert.Throws<ManifestValidationException>(() => PlatformManifestReader.ValidateDeployRequestBindings(data, null, "game_server"));
    }

    /// <summary>
    /// Each row parses an expression and asks for the first occurrence after the start, in UTC.
    /// Starting from the 10th at exactly noon gives the 13th rather than the same instant, so the
    /// start itself is not a match.
    /// </summary>
    [Theory]
    // day-of-month and day-of-week both restricted combine with OR: the 13th or a Friday.
    [InlineData("0 12 13 * fri", "2025-01-01T00:00", "2025-01-03T12:00")]
    [InlineData("0 12 13 * fri", "2025-01-10T12:00", "2025-01-13T12:00")]
    // 7 is Sunday; a stepped single value runs to the field's end.
    [InlineData("30 9 * * 7", "2025-01-01T00:00", "2025-01-05T09:30")]
    // A month that is not wanted jumps to the next year's.
    [InlineData("0 0 1 feb *", "2025-03-01T00:00", "2026-02-01T00:00")]
    public void Cron_next_occurrence_follows_the_classic_day_rule(string expr, string from, string next)
    {
        Assert.True(CronSchedule.TryParse(expr, out var s, out _));
        Assert.Equal(DateTime.Parse(next), s.GetNextOccurrence(DateTime.Parse(from), TimeZoneInfo.Utc));
    }

    [Fact]
    public void Cron_skips_a_daylight_saving_gap_and_refuses_malformed_fields()
    {
        Assert.True(CronSchedule.TryParse("30 2 * * *", out var s, out _));
        // The start at midnight UTC is 01:00 local, before the skipped hour. The expected 00:30 is
        // the UTC form of 02:30 at UTC+2.
        var berlin = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
        // 02:30 does not exist on 2025-03-30 in Berlin; the next is 02:30 CEST on the 31st.
        Assert.Equal(new DateTime(2025, 3, 31, 0, 30, 0), s.GetNextOccurrence(new DateTime(2025, 3, 30, 0, 0, 0), berlin));

        // Parse failures return false with a message naming the field. Too few fields, the
        // reversed range 5-1 and an unknown month name each give their own text.
        Assert.False(CronSchedule.TryParse("* * * *", out _, out var e1));
        Assert.Contains("exactly 5 fields", e1);
        Assert.False(CronSchedule.TryParse("0 5-1 * * *", out _, out var e2));
        Assert.StartsWith("hour: value out of range or reversed", e2);
        Assert.False(CronSchedule.TryParse("0 0 * smarch *", out _, out var e3));
        Assert.StartsWith("month: invalid value", e3);
    }

    [Fact]
    public void Package_references_resolve_for_a_build_from_the_bundle_projects_only()
    {
        // Root-level projects and those under _velbetec_vendor feed the build. The project in a
        // subfolder and UserFunction.csproj are left out, which is why the unparsable text in the
        // latter does not fail the call.
        var files = new Dictionary<string, string>
        {
            ["Game.csproj"] = """
                <Project><ItemGroup>
                  <PackageReference Include="Newtonsoft.Json" Version="13.0.3" />
                  <PackageReference Include="velbetec.sdk" />
                  <ProjectReference Include="..\VelbeTec.Platform.Sdk.Matchmaking\VelbeTec.Platform.Sdk.Matchmaking.csproj" />
                  <ProjectReference Include="../VelbeTec.Platform.Sdk/VelbeTec.Platform.Sdk.csproj" />
                </ItemGroup></Project>
                """,
            ["_velbetec_vendor/Lib/Lib.csproj"] = """<Project><ItemGroup><PackageReference Include="Newtonsoft.Json" Version="13.0.3" /></ItemGroup></Project>""",
            // Not dependency sources: a nested project and the generated one.
            ["sub/Other.csproj"] = """<Project><ItemGroup><PackageReference Include="Newtonsoft.Json" Version="1.0.0" /></ItemGroup></Project>""",
            ["UserFunction.csproj"] = "not xml",
        };
        // The second argument is the SDK version. The unversioned velbetec.sdk reference and both
        // SDK project references, whatever their slash style, resolve to canonical package ids at
        // 2.1.0. Newtonsoft.Json is named in two projects with one version and appears once.
        var resolved = CsprojPackageReferences.ResolveForBuild(files, "2.1.0");
        Assert.Equal(
            ["Newtonsoft.Json 13.0.3", "VelbeTec.Sdk 2.1.0", "VelbeTec.Sdk.Matchmaking 2.1.0"],
            resolved.Select(r => r.Id + " " + r.Version));
        // RenderItems turns the resolved list back into PackageReference lines with the given
        // indent.
        Assert.Contains("<PackageReference Include=\"VelbeTec.Sdk\" Version=\"2.1.0\" />", CsprojPackageReferences.RenderItems(resolved, "  "));
    }

    [Theory]
    [InlineData("""<Project><ItemGroup><PackageReference Include="A" Version="1" /></ItemGroup></Project>""", """<Project><ItemGroup><PackageReference Include="a" Version="2" /></ItemGroup></Project>""", "pinned to two different versions")]
    [InlineData("""<Project><ItemGroup><PackageReference Include="A" /></ItemGroup></Project>""", "<Project/>", "without a Version attribute")]
    [InlineData("""<Project><ItemGroup><PackageReference Include="VelbeTec.Platform.Sdk" Version="1" /></ItemGroup></Project>""", "<Project/>", "platform SDK project name")]
    public void Package_references_reject_shapes_the_review_cannot_cover(string first, string second, string message)
    {
        // Collect sees both projects together, so a conflict across files is caught. Ids compare
        // without case, so A and a conflict.
        var files = new Dictionary<string, string> { ["A.csproj"] = first, ["B.csproj"] = second };
        var ex = Assert.Throws<DomainException>(() => CsprojPackageReferences.Collect(files));
        // Each rejection is a DomainException with status 422 and the reason in Detail.
        Assert.Equal(422, ex.Status);
        Assert.Contains(message, ex.Detail);
    }


    [Fact]
    public void Deploy_tags_and_function_slugs_keep_their_shape_and_length()
    {
        // A 22-char tag is the longest Check allows. CheckForService accepts 23 chars with a short
        // service name, so the limit there depends on the service.
        Assert.Null(DeployTagRules.Check("release-22-chars-long1"));
        Assert.Contains("too long (23 chars; max 22)", DeployTagRules.Check("release-23-chars-long12"));
        Assert.Null(DeployTagRules.CheckForService("release-23-chars-long12", "short-svc"));
        Assert.Contains("too short", DeployTagRules.Check("v1"));
        Assert.StartsWith("must start with a lowercase letter", DeployTagRules.Check("v1-"));

        // A valid slug returns without throwing. A slug that is too short, one with a doubled
        // hyphen and one with an underscore each throw with a Detail naming the cause.
        FunctionSlug.Validate("match-score");
        Assert.Contains("is 2 chars", Assert.Throws<DomainException>(() => FunctionSlug.Validate("ab")).Detail);
        Assert.Contains("is invalid", Assert.Throws<DomainException>(() => FunctionSlug.Validate("my--fn")).Detail);
        Assert.Contains("is invalid", Assert.Throws<DomainException>(() => FunctionSlug.Validate("my_fn")).Detail);
    }
}
