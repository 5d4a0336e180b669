using System.Text.Json;
using System.Text.Json.Serialization;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Domain.Functions;

namespace VelbeTec.Platform.Application.FunctionBuild;

/// <summary>
/// The deploy unit's <c>platform.json</c> parsed (spec §5.5.1) — one manifest per deploy unit, at
/// the artifact root.
///
/// Immutable and equality-comparable (build-standards §1). All collections are <see cref="IReadOnlyList{T}"/> /
/// <see cref="IReadOnlyDictionary{TKey,TValue}"/> — never mutable <c>List</c>/<c>Dictionary</c>.
/// </summary>
public sealed record PlatformManifest(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("kind")] string Kind,
    [property: JsonPropertyName("language")] string Language,
    [property: JsonPropertyName("entry")] string Entry,
    [property: JsonPropertyName("sdk_version")] string SdkVersion,
    [property: JsonPropertyName("description")] string Description,
    [property: JsonPropertyName("auth")] string? Auth = null,
    [property: JsonPropertyName("execute")] IReadOnlyDictionary<string, JsonElement>? Execute = null,
    [property: JsonPropertyName("scaling")] ManifestScaling? Scaling = null,
    [property: JsonPropertyName("matchmaking")] MatchmakingManifest? Matchmaking = null,
    [property: JsonPropertyName("triggers")] IReadOnlyList<ManifestTrigger>? Triggers = null,
    [property: JsonPropertyName("env")] IReadOnlyDictionary<string, string>? Env = null,
    [property: JsonPropertyName("secrets")] IReadOnlyList<string>? Secrets = null)
{
    /// <summary>
    /// Whether the manifest authorises invocation from a given execution principal (spec §5.5.1.3).
    /// Missing <c>execute</c> map = default (all enabled). Only a literal <c>false</c> disables it.
    /// </summary>
    public bool ExecuteEnabled(string subject)
        => Execute is null
           || !Execute.TryGetValue(subject, out JsonElement v)
           || v.ValueKind != JsonValueKind.False;
}

/// <summary>
/// Reads and validates a deploy unit's <c>platform.json</c> (spec §5.5.1): the JSON-parse entry point
/// <see cref="Parse"/>, the schema / semantic validators that run after a successful parse, and the
/// platform-reserved name rejection for <c>env</c> and <c>secrets</c>
/// (<see cref="ValidateDeclaredEnvVarNames"/> / <see cref="ValidateDeclaredSecretNames"/>).
/// </summary>
public static class PlatformManifestReader
{
    public const string Filename = "platform.json";

    /// <summary>The <c>execute</c> subject keys (spec §5.5.1.3).</summary>
    public const string ExecuteSubjectClient = "client";
    public const string ExecuteSubjectServer = "server";
    public const string ExecuteSubjectBackend = "backend";

    /// <summary>The data-trigger <c>type</c> key (spec §5.5.1.2) and the valid values of its <c>ops</c>.</summary>
    public const string DataTriggerType = "data";
    public const string DataOpUpsert = "upsert";
    public const string DataOpDelete = "delete";

    /// <summary>
    /// Every secret-name binding (a manifest <c>"secrets"</c> entry, or a deploy request's <c>secrets</c>
    /// binding) is checked against the platform-reserved names and rejected at declaration
    /// (spec §10.4.3.3). The single rule both callers apply.
    /// </summary>
    /// <exception cref="ManifestValidationException">A declared name is a platform-reserved name (spec §5.5.1.1).</exception>
    public static void ValidateDeclaredSecretNames(IEnumerable<string> declaredNames)
    {
        var errors = new List<string>();
        CollectSecretNameErrors(declaredNames, errors);
        if (errors.Count is not 0)
            throw new ManifestValidationException("platform.json is invalid: " + string.Join("; ", errors), errors);
    }

    /// <summary>
    /// Every env-var-name binding (a manifest <c>"env"</c> key, or a deploy request's <c>env</c>
    /// binding) is checked against the platform-reserved names and rejected at declaration
    /// (spec §10.4.3.3) — and unlike a secret name, a blank/whitespace one is rejected too. The single
    /// rule both callers apply.
    /// </summary>
    /// <exception cref="ManifestValidationException">A declared name is platform-reserved (spec §5.5.1.1) or blank/whitespace.</exception>
    public static void ValidateDeclaredEnvVarNames(IEnumerable<string> declaredNames)
    {
        var errors = new List<string>();
        CollectEnvVarNameErrors(declaredNames, errors);
        if (errors.Count is not 0)
            throw new ManifestValidationException("platform.json is invalid: " + string.Join("; ", errors), errors);
    }

    /// <summary>
    /// Adds a <paramref name="errors"/> entry for the reserved secret names in
    /// <paramref name="declaredNames"/> — the platform-reserved policy and its rejection message both
    /// sit in <see cref="ReservedSecretNames"/>.
    /// </summary>
    private static void CollectSecretNameErrors(IEnumerable<string>? declaredNames, List<string> errors)
    {
        var reserved = ReservedSecretNames.Find(declaredNames);
        if (reserved.Count > 0)
            errors.Add(ReservedSecretNames.ErrorFor(reserved));
    }

    /// <summary>
    /// Adds a <paramref name="errors"/> entry when <paramref name="declaredNames"/> holds a
    /// blank/whitespace env-var name and one for the platform-reserved ones — the policy and both
    /// rejection messages sit in <see cref="ReservedEnvVarNames"/>. The blank rule adds a single
    /// entry however many blank names there are.
    /// </summary>
    private static void CollectEnvVarNameErrors(IEnumerable<string>? declaredNames, List<string> errors)
    {
        // Materialised once because the names are read twice (the blank check and the reserved
        // lookup); a null sequence becomes an empty list, so absent `env` adds no error.
        var names = declaredNames?.ToList() ?? new List<string>();
        // The blank check adds at most one entry, even if several names are blank.
        if (names.Any(ReservedEnvVarNames.IsBlank))
            errors.Add(ReservedEnvVarNames.BlankNameError());
        var reserved = ReservedEnvVarNames.Find(names);
        if (reserved.Count > 0)
            errors.Add(ReservedEnvVarNames.ErrorFor(reserved));
    }

    /// <summary>
    /// The validation for the triggers and scaling a standalone deploy request carries, which are
    /// given separately from the manifest (spec §5.5) but get the same schema and timezone rules
    /// (docs/architecture/bundle-contract-value-ownership.md). Throws when any rule fails.
    /// </summary>
    /// <param name="kind">The function's <c>kind</c> (spec §3.1), where this deploy request knows it: a data trigger is a cloud-function capability (spec §11.6.1), checked only when a kind is given (see <see cref="ValidateDataTriggerKind"/>).</param>
    public static void ValidateDeployRequestBindings(
        IReadOnlyList<ManifestTrigger>? triggers,
        ManifestScaling? scaling,
        string? kind = null)
    {
        // Every rule runs and adds to one list, so a request with bad scaling and bad triggers
        // reports both in one exception.
        var errors = new List<string>();
        ValidateScaling(scaling, errors);
        ValidateTriggers(triggers, errors);
        // With no kind given, this adds nothing, so a data trigger is allowed here unless the
        // caller passes the kind.
        ValidateDataTriggerKind(triggers, kind, errors);
        if (errors.Count is not 0)
            throw new ManifestValidationException("platform.json is invalid: " + string.Join("; ", errors), errors);
    }

    /// <summary>
    /// Parses, then validates; a manifest is returned only when it passes every rule, and is
    /// returned unchanged (no defaults such as the data-trigger ops are filled in).
    /// </summary>
    public static PlatformManifest Parse(string json)
    {
        PlatformManifest? m;
        try
        {
            m = JsonSerializer.Deserialize<PlatformManifest>(json, JsonOptions);
        }
        catch (JsonException ex)
        {
            // The JSON error keeps the parser's message and inner exception; Errors stays empty
            // because no rule ran.
            throw new ManifestValidationException($"platform.json is not valid JSON: {ex.Message}", ex);
        }
        // Reached when the document is the literal `null`.
        if (m is null)
            throw new ManifestValidationException("platform.json is empty.");

        Validate(m);
        return m;
    }

    private static void Validate(PlatformManifest m)
    {
        var errors = new List<string>();

        // The null/whitespace test comes first so a missing name is reported instead of throwing
        // in IsMatch. Example: "ab" is too short, "my--fn" has a double hyphen, "abc" passes.
        if (string.IsNullOrWhiteSpace(m.Name) || !SlugRegex.IsMatch(m.Name) || m.Name.Contains("--", StringComparison.Ordinal))
            errors.Add("name (slug) must match ^[a-z][a-z0-9-]{2,49}$ and may not contain '--'");

        if (string.IsNullOrWhiteSpace(m.Kind) || !KnownKinds.Contains(m.Kind))
            errors.Add("kind must be one of: " + string.Join(", ", KnownKinds));

        if (string.IsNullOrWhiteSpace(m.Language) || !KnownLanguages.Contains(m.Language))
            errors.Add("language must be one of: " + string.Join(", ", KnownLanguages));

        // spec §5.5.1: `entry` is required for a C# game server.
        if (m.Language == "csharp" && m.Kind == "game_server" && string.IsNullOrWhiteSpace(m.Entry))
            errors.Add("entry is required for csharp game_server (fully-qualified type name, e.g. MyNamespace.Server)");

        // A blank auth counts as absent and is not an error.
        if (!string.IsNullOrWhiteSpace(m.Auth) && !KnownAuth.Contains(m.Auth))
            errors.Add("auth must be one of: " + string.Join(", ", KnownAuth));

        if (m.Execute is not null)
        {
            foreach (var (subject, value) in m.Execute)
            {
                // Subjects are case-sensitive, so "Client" is unknown. An unknown subject's value
                // is not type-checked, giving one error per entry.
                if (!KnownExecuteSubjects.Contains(subject, StringComparer.Ordinal))
                    errors.Add($"execute.{subject} is not a recognised subject (known: {string.Join(", ", KnownExecuteSubjects)})");
                else if (value.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
                    errors.Add($"execute.{subject} must be a boolean (true or false)");
            }
        }

        ValidateScaling(m.Scaling, errors);
        ValidateTriggers(m.Triggers, errors);
        // Runs even when Kind was already rejected above, so an unknown kind with a data trigger
        // gets both errors.
        ValidateDataTriggerKind(m.Triggers, m.Kind, errors);

        // Only the env keys are checked; the values are not.
        CollectEnvVarNameErrors(m.Env?.Keys, errors);
        CollectSecretNameErrors(m.Secrets, errors);

        if (errors.Count is not 0)
            throw new ManifestValidationException("platform.json is invalid: " + string.Join("; ", errors), errors);
    }

    private static void ValidateScaling(ManifestScaling? scaling, List<string> errors)
    {
        // Absent scaling means no scaling rules apply.
        if (scaling is not { } s) return;

        // A blank policy is accepted as "not set".
        if (!string.IsNullOrWhiteSpace(s.Policy) && !PlatformScaleDefaults.Policies.Contains(s.Policy))
            errors.Add("scaling.policy must be one of: " + string.Join(", ", PlatformScaleDefaults.Policies));
        if (s.MinReplicas is { } minR && minR < 0)
            errors.Add("scaling.min_replicas must be >= 0");
        if (s.MaxReplicas is { } maxR && maxR < 1)
            errors.Add("scaling.max_replicas must be >= 1");
        if (s.DesiredReplicas is { } desR && desR < 0)
            errors.Add("scaling.desired_replicas must be >= 0");
        // Compared only when both are given. Example: min 3, max 2 is rejected; min 5 with no max
        // passes. A negative min can produce this error and the one above together.
        if (s.MinReplicas is { } minV && s.MaxReplicas is { } maxV && minV > maxV)
            errors.Add("scaling.min_replicas must be <= scaling.max_replicas");
    }

    private static void ValidateTriggers(IReadOnlyList<ManifestTrigger>? triggers, List<string> errors)
    {
        if (triggers is null || triggers.Count == 0) return;
        for (var i = 0; i < triggers.Count; i++)
        {
            var t = triggers[i];
            // The index goes into every message, e.g. "triggers[2].cron is required ...".
            var label = $"triggers[{i}]";
            if (string.IsNullOrWhiteSpace(t.Type) || !KnownTriggerTypes.Contains(t.Type))
            {
                errors.Add(label + ".type must be one of: " + string.Join(", ", KnownTriggerTypes));
                // An unknown type skips the type-specific checks, so each bad type gives exactly
                // one error.
                continue;
            }
            // Types other than data and scheduled have no further rules here.
            if (t.Type == DataTriggerType)
                ValidateDataTrigger(t, label, errors);
            else if (t.Type == "scheduled")
            {
                // `cron` is required even when `cron_by_env` is given, and both are parsed.
                if (string.IsNullOrWhiteSpace(t.Cron))
                    errors.Add(label + ".cron is required for a scheduled trigger");
                else if (!CronSchedule.TryParse(t.Cron, out _, out var cronError))
                    errors.Add(label + ".cron is invalid (" + cronError + ")");
                // The environment keys are not validated; each expression is, and its key is named
                // in the error.
                if (t.CronByEnv is { Count: > 0 } byEnv)
                    foreach (var (env, expr) in t.CronByEnv)
                        if (!CronSchedule.TryParse(expr, out _, out var envCronError))
                            errors.Add($"{label}.cron_by_env[{env}] is invalid ({envCronError})");
                // A blank timezone passes; ResolveTimezone treats it as UTC.
                if (!string.IsNullOrWhiteSpace(t.Timezone) && !IsKnownTimezone(t.Timezone))
                    errors.Add(label + ".timezone '" + t.Timezone + "' is not a recognised time zone");
                if (!string.IsNullOrWhiteSpace(t.CatchUp) && !KnownCatchUp.Contains(t.CatchUp))
                    errors.Add(label + ".catch_up must be one of: " + string.Join(", ", KnownCatchUp));
                // Bounds are inclusive: 1 and 3600 pass, 0 and 3601 fail.
                if (t.TimeoutS is { } timeout && (timeout < 1 || timeout > 3600))
                    errors.Add(label + ".timeout_s must be between 1 and 3600");
            }
        }
    }

    /// <summary>
    /// The schema for a data trigger (spec §5.5.1.2): a non-empty <c>entity</c>, optional
    /// <c>fields</c> (no blank names, no duplicates) and optional <c>ops</c> (each one of
    /// <see cref="KnownDataOps"/>; empty is a mistake, not a request for the default). Reached only
    /// for a <c>"data"</c> trigger.
    /// </summary>
    private static void ValidateDataTrigger(ManifestTrigger t, string label, List<string> errors)
    {
        if (string.IsNullOrWhiteSpace(t.Entity))
            errors.Add(label + ".entity is required for a data trigger (the name of the entity whose rows it watches)");
        if (t.Fields is { } fields)
        {
            // Duplicates are looked for only when no name is blank. Matching is ordinal, so "Id"
            // and "id" are distinct. Example: ["a","a"] gives a distinct count of 1 against 2
            // entries.
            if (fields.Any(string.IsNullOrWhiteSpace))
                errors.Add(label + ".fields may not contain a blank field name");
            else if (fields.Distinct(StringComparer.Ordinal).Count() != fields.Count)
                errors.Add(label + ".fields names a field more than once");
        }
        // A missing `ops` passes and means DefaultDataOps; only an explicit empty list is an
        // error.
        if (t.Ops is { } ops)
        {
            if (ops.Count == 0)
                errors.Add(label + ".ops may not be empty; omit it to watch upserts only");
            else if (ops.FirstOrDefault(op => !KnownDataOps.Contains(op, StringComparer.Ordinal)) is { } badOp)
                errors.Add($"{label}.ops value '{badOp}' is not supported (known: {string.Join(", ", KnownDataOps)})");
        }
        // The worker's cap is 3600 s.
        if (t.TimeoutS is { } timeout && (timeout < 1 || timeout > 3600))
            errors.Add(label + ".timeout_s must be between 1 and 3600");
    }

    /// <summary>
    /// Refuses a data trigger on a function whose <paramref name="kind"/> is given and is not
    /// <c>cloud_function</c>: the data trigger is a cloud-function capability (spec §11.6.1). A blank
    /// <paramref name="kind"/> skips the check.
    /// </summary>
    private static void ValidateDataTriggerKind(IReadOnlyList<ManifestTrigger>? triggers, string? kind, List<string> errors)
    {
        // A blank kind skips the check because the caller may not know it. On the manifest path a
        // blank kind is already reported by Validate.
        if (string.IsNullOrWhiteSpace(kind) || kind == "cloud_function") return;
        // The match is exact, so a trigger whose type was rejected as unknown never triggers this
        // error.
        if (triggers is null || !triggers.Any(t => t.Type == DataTriggerType)) return;
        errors.Add("a data trigger is only supported on a cloud_function; a " + kind + " is not invoked per data change");
    }

    /// <summary>
    /// Whether <paramref name="id"/> is a schedule time zone this platform can actually resolve —
    /// accepts empty, <c>UTC</c> and the host's IANA/Windows ids; an unresolvable name is invalid
    /// (spec §5.5.1).
    /// </summary>
    public static bool IsKnownTimezone(string? id)
    {
        // "UTC" is matched in any case; an empty id is valid and means UTC.
        if (string.IsNullOrWhiteSpace(id) || string.Equals(id, "UTC", StringComparison.OrdinalIgnoreCase)) return true;
        // Lookup uses the host's time-zone data, so the same id can pass on one host and fail on
        // another.
        return TimeZoneInfo.TryFindSystemTimeZoneById(id, out _);
    }

    /// <summary>
    /// Resolves a schedule's time zone: <c>UTC</c> or empty → <see cref="TimeZoneInfo.Utc"/>;
    /// a resolvable <paramref name="id"/> → that zone; and anything not resolvable → also
    /// <see cref="TimeZoneInfo.Utc"/>, so an un-parsable <c>timezone</c> runs in UTC instead of failing.
    /// </summary>
    public static TimeZoneInfo ResolveTimezone(string? id)
        => string.IsNullOrWhiteSpace(id) || string.Equals(id, "UTC", StringComparison.OrdinalIgnoreCase)
            ? TimeZoneInfo.Utc
            : TimeZoneInfo.TryFindSystemTimeZoneById(id, out var resolved) ? resolved : TimeZoneInfo.Utc;

    /// <summary>
    /// Length 3 to 50: one leading letter plus 2 to 49 more characters.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex SlugRegex = new("^[a-z][a-z0-9-]{2,49}$", System.Text.RegularExpressions.RegexOptions.Compiled);
    private static readonly HashSet<string> KnownKinds = new(StringComparer.Ordinal) { "game_server", "cloud_function" };
    private static readonly HashSet<string> KnownLanguages = new(StringComparer.Ordinal) { "csharp", "node", "python", "go" };
    private static readonly HashSet<string> KnownAuth = new(StringComparer.Ordinal) { "none", "player" };
    private static readonly string[] KnownExecuteSubjects = [ExecuteSubjectClient, ExecuteSubjectServer, ExecuteSubjectBackend];
    /// <summary>The trigger types the platform recognises.</summary>
    private static readonly HashSet<string> KnownTriggerTypes = new(StringComparer.Ordinal) { "http", "bus", "scheduled", "rpc", DataTriggerType };

    /// <summary>
    /// The change kinds a data trigger can select (spec §11.6.4): <c>upsert</c> and <c>delete</c>.
    /// </summary>
    public static readonly IReadOnlyList<string> KnownDataOps = [DataOpUpsert, DataOpDelete];

    /// <summary>A data trigger's default <c>ops</c> (spec §5.5.1.2): upserts only.</summary>
    public static readonly IReadOnlyList<string> DefaultDataOps = [DataOpUpsert];

    /// <summary>
    /// A blank catch_up is not checked against this set.
    /// </summary>
    public static readonly HashSet<string> KnownCatchUp = new(StringComparer.Ordinal) { "skip", "run_once" };

    /// <summary>
    /// Web defaults make property names case-insensitive and accept numbers written as JSON
    /// strings. JSON comments and trailing commas are also tolerated.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };
}
