namespace VelbeTec.Platform.Domain.Storefronts;

/// <summary>Who a storefront is shown to: a preset, narrowed by platform and country allowlists (empty = all).</summary>
public class Audience
{
}
