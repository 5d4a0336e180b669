using VelbeTec.Platform.Cli.Output;

namespace VelbeTec.Platform.Cli.Publish;

/// <summary>One planned step: which local function, and whether it already exists on the platform.</summary>
public sealed record PublishAction(LocalFunction Function, PublishActionKind Kind);

/// <summary>
/// Turns "which functions are here" + "which slugs are already deployed" into the ordered plan `velbetec publish`
/// executes. No I/O: the caller supplies the slug set (its own `ls-functions` snapshot), which keeps this testable
/// and keeps the "plan from one snapshot" rule in one place.
/// </summary>
public static class PublishPlanner
{
    /// <summary>The plan: functions already deployed are Updates, the rest are Creates; ordered by slug so the plan
    /// and its summary are identical across runs. <paramref name="only"/> (`--only`) restricts the plan to the named
    /// slugs; naming a slug that is not here is a CliError rather than a silent no-op.</summary>
    public static IReadOnlyList<PublishAction> Build(
        IReadOnlyList<LocalFunction> local, ISet<string> deployedSlugs, IReadOnlyList<string> only)
    {
        var selected = local;
        if (only.Count > 0)
        {
            // Duplicate --only values collapse in the set; matching is ordinal, so slugs differ by
            // case.
            var wanted = new HashSet<string>(only, StringComparer.Ordinal);
            // Every unknown slug is reported at once, sorted, rather than failing on the first
            // one.
            var unknown = wanted.Where(w => local.All(f => f.Slug != w))
                                .OrderBy(w => w, StringComparer.Ordinal)
                                .ToList();
            if (unknown.Count > 0)
            {
                throw new CliError(
                    unknown.Count == 1
                        ? "--only '" + unknown[0] + "' matches no function in this solution"
                        : "--only " + string.Join(", ", unknown.Select(u => "'" + u + "'")) + " match no function in this solution",
                    local.Count == 0
                        ? "the solution contains no function manifests."
                        : "functions found here: " + string.Join(", ", local.Select(f => f.Slug)) + ".",
                    "--only takes a function slug as written in its platform.json.",
                    "unknown_function_filter", 1);
            }
            // Filtering keeps only functions from local, so the plan never contains a slug that
            // has no manifest.
            selected = local.Where(f => wanted.Contains(f.Slug)).ToList();
        }

        // An empty --only list means every local function is planned; with no local functions the
        // plan is empty and no error is raised.
        return selected
            .Select(f => new PublishAction(
                f, deployedSlugs.Contains(f.Slug) ? PublishActionKind.Update : PublishActionKind.Deploy))
            .OrderBy(a => a.Kind == PublishActionKind.Update) // creates first: the common first-run shape, and it
            .ThenBy(a => a.Function.Slug, StringComparer.Ordinal)   // makes a partial failure say "created N, updated 0"
            .ToList();                                              // rather than reading backwards.
    }
}
