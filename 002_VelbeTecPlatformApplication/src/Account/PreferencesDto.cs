namespace VelbeTec.Platform.Application.Account;

/// <summary>
/// The operator's appearance / locale preferences — mirrors <c>OperatorPreferences</c> in the
/// console's <c>lib/preferences.ts</c>. <see cref="DefaultProjectId"/> is optional and nullable.
/// </summary>
public sealed record PreferencesDto(string Theme, string Density, string Timezone, string? DefaultProjectId = null)
{
    /// <summary>
    /// These constants are also the Default values, so changing them changes what an untouched
    /// account reports.
    /// </summary>
    public const string ThemeSystem = "system";
    public const string DensityRegular = "regular";

    /// <summary>Untouched account fallback — system theme, regular density, no timezone.</summary>
    public static PreferencesDto Default => new(ThemeSystem, DensityRegular, null!);
}
