namespace VelbeTec.Platform.Application.Account;

/// <summary>
/// Sparse update — each field carries an explicit <c>*Set</c> flag so the three-state
/// <see cref="DefaultProjectId"/> is unambiguous: set-false ⇒ leave, set-true + null ⇒ clear,
/// set-true + value ⇒ set.
/// </summary>
public sealed record PreferencesPatch
{
    /// <summary>
    /// Each value counts only alongside its Set flag, because a bare null cannot tell "leave
    /// unchanged" from "clear".
    /// </summary>
    public bool ThemeSet { get; init; }
    public string? Theme { get; init; }

    public bool DensitySet { get; init; }
    public string? Density { get; init; }

    public bool TimezoneSet { get; init; }
    public string? Timezone { get; init; }

    public bool DefaultProjectIdSet { get; init; }
    public string? DefaultProjectId { get; init; }
}
