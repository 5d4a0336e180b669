namespace VelbeTec.Platform.Domain.Settings;

using VelbeTec.Platform.Domain.Common;

/// <summary>Per-user UI settings: theme, density and an open tweaks map.</summary>
public class UserSettings : Entity
{
    public string UserId { get; set; } = string.Empty;
    public string? Theme { get; set; }
    public string? Density { get; set; }
    public Dictionary<string, object?>? Tweaks { get; set; }
}
