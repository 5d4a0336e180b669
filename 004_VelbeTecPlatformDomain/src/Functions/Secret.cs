using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Functions;

/// <summary>Platform-env secret. The value is held encrypted in
/// <see cref="ValueCipher"/>; <see cref="ValueMasked"/> is the display form.</summary>
public class Secret : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Only the encrypted form is persisted; ValueMasked must be refreshed whenever the value
    /// changes.
    /// </summary>
    public string ValueCipher { get; set; } = string.Empty;
    public string ValueMasked { get; set; } = "—";
    public string? Description { get; set; }
    /// <summary>
    /// Function ids referencing this secret, used to show impact before rotation.
    /// </summary>
    public List<string> UsedBy { get; set; } = new();
    public DateTime? RotatedAt { get; set; }
    public string? RotatedBy { get; set; }
}
