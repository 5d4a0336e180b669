namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>The per-env refusal state; `Open` refuses neither writes nor maintenance.</summary>
public sealed record AuthorityEnvState(string? WritesRefused, string? MaintenanceRefused)
{
    public static readonly AuthorityEnvState Open = new(null, null);
}
