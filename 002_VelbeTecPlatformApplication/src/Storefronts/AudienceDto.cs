using System.ComponentModel;

namespace VelbeTec.Platform.Application.Storefronts;

/// <summary>
/// Resource projection of a storefront's audience policy: which player
/// segment the storefront targets and the platform / country allowlists
/// used to narrow it.
/// </summary>
public sealed record AudienceDto(
    [property: Description("Audience preset key (e.g. 'all_players').")]
    string Preset,
    [property: Description("Platform ids the storefront is limited to; empty list = all platforms.")]
    IReadOnlyList<string> PlatformsAllowlist,
    [property: Description("ISO country codes the storefront is limited to; empty list = all countries.")]
    IReadOnlyList<string> CountriesAllowlist);
