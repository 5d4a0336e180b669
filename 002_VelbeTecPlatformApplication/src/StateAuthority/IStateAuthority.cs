namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>
/// The API-side state authority for one domain.
/// </summary>
public interface IStateAuthority
{
    /// <summary>Whether the state authority is enabled.</summary>
    bool Enabled { get; }

    /// <summary>The API-domain authority engine when enabled.</summary>
    StateAuthorityEngine Current { get; }
}
