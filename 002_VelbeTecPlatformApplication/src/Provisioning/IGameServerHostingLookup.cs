namespace VelbeTec.Platform.Application.Provisioning;

// resolves a game server's hosting details
public interface IGameServerHostingLookup
{
    // returns the hosting details for a live server, or null
    Task<GameServerHosting?> ResolveAsync(string projectId, string env, string executorSlug, CancellationToken ct);
}
