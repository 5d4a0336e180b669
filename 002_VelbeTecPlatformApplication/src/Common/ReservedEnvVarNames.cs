namespace VelbeTec.Platform.Application.Common;

/// <summary>Environment-variable names a function manifest may not declare: the whole <c>PLATFORM_*</c> and
/// <c>VELBETEC_*</c> prefixes belong to the platform, which injects its own variables (deployment ids, the internal
/// function URLs, API origins, auth) into every service. A declared variable of the same name would collide with a
/// platform-injected one — the worker applies platform entries over the declared set, so the platform value would win
/// and the declaration would be a silent no-op — so declaring one is a contract error, not a hint. See
/// <c>docs/spec/intent/orchestration.md</c> (Function Manifest; Configuration Plane).</summary>
public static class ReservedEnvVarNames
{
    public const string Prefix = "PLATFORM_";
    public const string VelbeTecPrefix = "VELBETEC_";

    /// <summary>
    /// Ordinal StartsWith, so case matters: "platform_x" passes, while the bare "PLATFORM_" is
    /// itself reserved. A null name is never reserved.
    /// </summary>
    public static bool IsReserved(string? name) =>
        name is not null && Prefixes.Any(prefix => name.StartsWith(prefix, StringComparison.Ordinal));

    /// <summary>A key with nothing to address — empty or whitespace. The manifest declares env as a map, but a
    /// non-object <c>env</c> (a scalar) has no keys to read, and the worker would then apply no declared variables at
    /// all: the function would deploy without them and fail at request time — worse than the declaration not existing,
    /// because nothing fails until the variable is needed. So such a manifest is refused next to a reserved name.</summary>
    public static bool IsBlank(string? name) => string.IsNullOrWhiteSpace(name);

    /// <summary>The declared names that carry a reserved prefix, distinct by ordinal comparison (env keys are
    /// case-sensitive, so <c>Platform_X</c> is not reserved and its case-twin is not a duplicate), in first-occurrence
    /// order. Both the upload contract validation and the worker's apply refusal report it, so an offending manifest is
    /// named the same way before it ships and if it somehow reaches the worker.</summary>
    public static IReadOnlyList<string> Find(IEnumerable<string>? declaredNames)
        => declaredNames is null
            ? Array.Empty<string>()
            : declaredNames
                .Where(IsReserved)
                .Distinct(StringComparer.Ordinal)
                .ToList();

    public static string ErrorFor(IEnumerable<string> reservedNames)
    {
        // Materialised once, so the count check and the join each walk the same list instead of
        // re-enumerating the caller's sequence.
        var names = reservedNames.ToList();
        var scopes = $"'{Prefix}' or '{VelbeTecPrefix}'";
        // Expects a non-empty list, as Find returns when it finds anything; an empty one falls
        // into the plural branch and names nobody.
        var reason = names.Count == 1
            ? $"{Quote(names[0])} uses a reserved name prefix ({scopes})"
            : $"{string.Join(", ", names.Select(Quote))} use a reserved name prefix ({scopes})";
        return $"env: {reason} and may not be declared by a function; the platform injects its own " +
               $"'{Prefix}*'/'{VelbeTecPrefix}*' variables into every service and a declared one would be discarded, " +
               $"so rename the variable";
    }

    public static string BlankNameError() =>
        $"env: a variable name is empty or whitespace; every env key must be a non-blank name";

    private static string Quote(string name) => $"'{name}'";

    /// <summary>
    /// IsReserved reads only this array. A prefix added here is not named in ErrorFor's message,
    /// which spells out the two constants itself.
    /// </summary>
    private static readonly string[] Prefixes = [Prefix, VelbeTecPrefix];
}
