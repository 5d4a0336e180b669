namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>Where traffic figures come from.</summary>
public static class TrafficSources
{
    /// <summary>
    /// Exact lowercase wire strings. Unavailable stands in place of provider-sourced figures.
    /// </summary>
    public const string Provider = "provider";
    public const string Unavailable = "unavailable";
}
