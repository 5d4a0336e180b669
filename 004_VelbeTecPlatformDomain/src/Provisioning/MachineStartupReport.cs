namespace VelbeTec.Platform.Domain.Provisioning;

/// <summary>The latest report a machine delivered for one startup phase.</summary>
public class MachineStartupReport
{
    public string Phase { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public int? ExitCode { get; set; }
    public string Detail { get; set; } = string.Empty;
    public DateTime At { get; set; }
    public string Source { get; set; } = string.Empty;
}
