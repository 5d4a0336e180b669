namespace VelbeTec.Platform.Domain.Players;

/// <summary>The result of a provider sign-in, waiting for the game to collect it (design: <c>player-sso/design.md §1</c>).</summary>
public class PlayerAuthHandoff : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    /// <summary>
    /// The sign-in state this handoff answers; the game collects the result by this id.
    /// </summary>
    public string StateId { get; set; } = string.Empty;
    public string Provider { get; set; } = string.Empty;
    public string PlayerId { get; set; } = string.Empty;

    /// <summary>Whether the provider exchange created this player rather than finding one already linked.</summary>
    public bool IsNew { get; set; }

    /// <summary>
    /// After this time the handoff should no longer be handed out.
    /// </summary>
    public DateTime ExpiresAt { get; set; }
}
