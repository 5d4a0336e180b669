namespace VelbeTec.Platform.Application.Settings;

/// <summary>Access to the platform's own settings store.</summary>
public interface IOperatorSettingsStore
{
    /// <summary>
    /// Returns null when the user has no stored settings. FindUserTweaks below is synchronous and
    /// returns a mutable dictionary.
    /// </summary>
    Task<VelbeTec.Platform.Domain.Settings.UserSettings?> FindUserAsync(string userId, CancellationToken ct);

    /// <summary>
    /// The tweaks of a user's settings, or null when they have none.</summary>
    Dictionary<string, object?>? FindUserTweaks(string userId);

    Task UpsertUserAsync(VelbeTec.Platform.Domain.Settings.UserSettings settings, CancellationToken ct);
}
