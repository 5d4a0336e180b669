/*
 * Ties one provider subject to one player within a project and env.
 */
namespace VelbeTec.Platform.Domain.Players;

/// <summary>The (provider, subject) ↔ player mapping for one project+env (design: <c>player-sso/design.md §1</c>).</summary>
public class PlayerExternalIdentity : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";

    public string PlayerId { get; set; } = string.Empty;
    public string Provider { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;

    /// <summary>
    /// LinkedAt has no default and stays DateTime.MinValue unless assigned, while LastSignedIn
    /// stays null.
    /// </summary>
    public DateTime LinkedAt { get; set; }
    public DateTime? LastSignedIn { get; set; }
}
