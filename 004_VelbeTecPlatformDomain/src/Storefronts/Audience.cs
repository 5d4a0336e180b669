namespace VelbeTec.Platform.Domain.Storefronts;

/// <summary>Who a storefront is shown to: a preset, narrowed by platform and country allowlists (empty = all).</summary>
public class Audience
{
    public string Preset { get; set; } = "all_players";
    public List<string> PlatformsAllowlist { get; set; } = [];
    public List<string> CountriesAllowlist { get; set; } = [];
}
