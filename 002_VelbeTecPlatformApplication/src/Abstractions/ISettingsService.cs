using VelbeTec.Platform.Application.Account;
using VelbeTec.Platform.Application.Settings;

namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>
/// Per-external-userId UI customization. <c>userId</c> is the external user-id the caller supplies (a plain string,
/// never a Player/Account id).
/// GET on a never-initialized user returns a default shape without writing a row — the first PUT inserts the row.
/// PUT replaces the row's data WHOLESALE — partial updates are the caller's job.
///
/// `GetPreferencesAsync` and `UpdatePreferencesAsync` are the typed preferences sub-resource
/// (GET/PUT /preferences). They share the same row.
/// </summary>
public interface ISettingsService
{
    /// <summary>
    /// Keyed only by the external userId string. Do not pass a Player or Account id.
    /// </summary>
    Task<UserSettingsDto> GetUserAsync(string userId, CancellationToken ct);
    Task<UserSettingsDto> PutUserAsync(string userId, UserSettingsDto req, CancellationToken ct);
    Task<PreferencesDto> GetPreferencesAsync(string userId, CancellationToken ct);
    /// <summary>
    /// Takes a patch, while PutUserAsync replaces the whole row. Both touch the row the preferences
    /// live in.
    /// </summary>
    Task<PreferencesDto> UpdatePreferencesAsync(string userId, PreferencesPatch patch, CancellationToken ct);
}
