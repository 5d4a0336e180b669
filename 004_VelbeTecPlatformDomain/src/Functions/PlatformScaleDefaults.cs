using System.Linq;

namespace VelbeTec.Platform.Domain.Functions;

/// <summary>
/// Default replica-scaling block for a project. The project's manifest
/// scaling block overrides any of these per field; <see cref="Resolve"/> is
/// the one place the fallback arithmetic lives.
/// </summary>
public static class PlatformScaleDefaults
{
    /// <summary>Default scaling policy.</summary>
    public const string Policy = "auto";

    /// <summary>Default desired replica count.</summary>
    public const int DesiredReplicas = 1;

    /// <summary>Default minimum replica count.</summary>
    public const int MinReplicas = 0;

    /// <summary>Default maximum replica count.</summary>
    public const int MaxReplicas = 5;

    /// <summary>Resolve a project kind's <see cref="ScalingSpec"/> from its
    /// manifest <see cref="ManifestScaling"/> with kind-aware fallbacks. Each field is
    /// resolved independently.</summary>
    /// <param name="manifest">The project's manifest scaling block, or
    /// null when the project didn't declare one.</param>
    /// <param name="kind">The project's manifest kind.</param>
    public static ScalingSpec Resolve(ManifestScaling? manifest, string kind)
    {
        // Game servers stay unreplicated.
        bool isGame = string.Equals(kind,
            "game_server", StringComparison.Ordinal);

        // A game server gets min, max and desired of 1 each; other kinds get 0, 5 and 1.
        int fallbackMin = isGame ? 1 : MinReplicas;
        int fallbackMax = isGame ? 1 : MaxReplicas;
        int fallbackDesired = isGame ? 1 : DesiredReplicas;

        // Manifest values override per field without range checks, so min above max passes
        // through; e.g. manifest max 2 with no min on a web kind gives min 0, max 2, desired 1.
        return new ScalingSpec
        {
            // Normalize an off-contract policy value to the default.
            Policy = Normalize(manifest?.Policy, Policy, Policies),
            DesiredReplicas = manifest?.DesiredReplicas ?? fallbackDesired,
            MinReplicas = manifest?.MinReplicas ?? fallbackMin,
            MaxReplicas = manifest?.MaxReplicas ?? fallbackMax,
        };
    }

    /// <summary>Falls back to `fallback` over a value that is absent or off-contract.</summary>
    private static string Normalize(string? value, string fallback, IReadOnlyList<string> allowed)
        => string.IsNullOrWhiteSpace(value) || !allowed.Contains(value) ? fallback : value;

    /// <summary>The accepted policy values.</summary>
    public static readonly IReadOnlyList<string> Policies = new[] { "manual", "auto" };
}
