namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// The settings vocabulary of <see cref="MachineRetirementMode"/>.
/// </summary>
public static class MachineRetirementModes
{
    public const string Manual = "manual";
    public const string Automatic = "automatic";

    /// <summary>All settings values, for validation messages and admin UIs.</summary>
    public static readonly string[] All = [Manual, Automatic];

    /// <summary>
    /// Parses a settings value. An absent or empty value is
    /// <see cref="MachineRetirementMode.Manual"/> — the safe default, because
    /// the alternative deletes instances out from under whoever pays for
    /// them. Returns <see langword="false"/> for anything else.
    /// </summary>
    public static bool TryParse(string? value, out MachineRetirementMode mode)
    {
        mode = MachineRetirementMode.Manual;
        // Absent, empty or whitespace-only values are accepted as Manual and return true.
        if (string.IsNullOrWhiteSpace(value)) return true;
        // Trimmed and case-insensitive, so " Automatic " is accepted. Any other text returns false
        // with mode left at Manual.
        switch (value.Trim().ToLowerInvariant())
        {
            case Manual:
                return true;
            case Automatic:
                mode = MachineRetirementMode.Automatic;
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Every value other than Automatic maps to "manual".
    /// </summary>
    public static string Name(MachineRetirementMode mode) =>
        mode == MachineRetirementMode.Automatic ? Automatic : Manual;
}
