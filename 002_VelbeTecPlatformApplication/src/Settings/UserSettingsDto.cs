using System.Collections.Generic;

namespace VelbeTec.Platform.Application.Settings
{
    /// <summary>
    /// Per-owner UI settings: theme, density and an open <c>Tweaks</c> vector.
    /// Owned by the current user; never carries another account's preferences.
    /// </summary>
    public sealed record UserSettingsDto(string? Theme, string? Density, Dictionary<string, object?>? Tweaks);
}
