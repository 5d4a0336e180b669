namespace VelbeTec.Platform.Domain.Settings;

using VelbeTec.Platform.Domain.Common;

/// <summary>Per-user UI settings: theme, density and an open tweaks map.</summary>
public class UserSettings : Entity
{
}
