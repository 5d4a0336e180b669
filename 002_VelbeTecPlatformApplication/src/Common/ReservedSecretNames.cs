namespace VelbeTec.Platform.Application.Common;

/// <summary>Secret names a function manifest may not declare. Unlike the <c>PLATFORM_*</c>/<c>VELBETEC_*</c>
/// environment-variable prefixes — which are a whole namespace reserved for the platform — these are exact names the platform injects into every function itself: minting one in a manifest would collide with the platform's own value
/// and the worker prefers the platform value, so the declaration would be silently shadowed (see
/// <c>docs/spec/intent/orchestration.md</c>, Function Manifest). They are still understood by the vault — the worker
/// emits the reserved-name refusal for one it somehow receives — but this is the upload-time contract that stops them
/// reaching the worker at all.</summary>
public static class ReservedSecretNames
{
    /// <summary>The platform's Edgegap orchestrator token. Only the trusted server reads it (the remote-exec orchestrator
    /// adapter, for server-side test launches); a grant naming it from a worker's auto-detected operator
    /// credential is refused.</summary>
    public const string OrchestratorToken = "EDGEGAP_API_TOKEN";

    /// <summary>The platform's own API key. The platform mounts its own copy of this from the vault whenever a function
    /// calls platform context, so it is never fetched on the function's behalf through the worker indirection.</summary>
    public const string PlatformApiKey = "PLATFORM_API_KEY";

    /// <summary>
    /// An exact-match set under ordinal comparison: "edgegap_api_token", or a longer name that
    /// merely starts with one of these, is not reserved. A name added here is reserved by Find, but
    /// ErrorFor's explanation still mentions only these two.
    /// </summary>
    public static readonly IReadOnlySet<string> All = new HashSet<string>(StringComparer.Ordinal)
    {
        OrchestratorToken,
        PlatformApiKey,
    };

    /// <summary>
    /// Null short-circuits to false, so a null entry in Find's input is dropped, not passed to the
    /// set.
    /// </summary>
    public static bool IsReserved(string? name) => name is not null && All.Contains(name);

    /// <summary>The declared names that are reserved, distinct by ordinal comparison (these names are case-SENSITIVE,
    /// so <c>EDGEGAP_API_TOKEN_extra</c> is inert and <c>edgegap_api_token</c> is not this credential) and in
    /// first-occurrence order. Shared between the upload contract validation and the worker's apply refusal so an
    /// offending manifest is named the same way by both, whether it is refused before it ships or if it somehow reaches
    /// the worker anyway.</summary>
    public static IReadOnlyList<string> Find(IEnumerable<string>? declaredNames)
        => declaredNames is null
            ? Array.Empty<string>()
            : declaredNames.Where(IsReserved).Distinct(StringComparer.Ordinal).ToList();

    public static string ErrorFor(IEnumerable<string> reservedNames)
    {
        var names = reservedNames.ToList();
        // Expects a non-empty list from Find; an empty one takes the plural branch and names
        // nobody.
        var reason = names.Count == 1
            ? $"{Quote(names[0])} is a reserved platform secret name"
            : $"{string.Join(", ", names.Select(Quote))} are reserved platform secret names";
        // This trailing explanation is fixed text about both names, whichever of them was actually
        // found.
        return $"secrets: {reason} and may not be declared by a function; " +
               $"'{OrchestratorToken}' is read server-side at launch time only and is never injected " +
               $"into a function, and '{PlatformApiKey}' is mounted by the platform itself";
    }

    private static string Quote(string name) => $"'{name}'";
}
