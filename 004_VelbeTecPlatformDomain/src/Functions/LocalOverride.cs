namespace VelbeTec.Platform.Domain.Functions;

/// <summary>Local-env override lock · stored on the function document itself.</summary>
public class LocalOverride
{
    /// <summary>
    /// Identifies the single process holding the local override, so a second developer can see who
    /// owns it.
    /// </summary>
    public string Developer { get; set; } = string.Empty;
    public string Host { get; set; } = string.Empty;
    public int Pid { get; set; }
    public DateTime StartedAt { get; set; }
    public string CliVersion { get; set; } = string.Empty;
}
