/*
 * Data contracts for placement: an input bundling the request, candidate rooms, config, seed and
 * optional lobby state and excluded rooms, and a verdict to place, start or wait.
 */
namespace VelbeTec.Platform.Application.Matchmaking.Placement;

public sealed record ExcludedRoom(string RoomName, string Reason, string? Detail = null);

public sealed record PlacementInput(
    PlacementRequest Request,
    IReadOnlyList<CandidateRoom> Candidates,
    PlacementConfig Config,
    long Seed,
    string? LobbyStateJson = null,
    IReadOnlyList<ExcludedRoom>? ExcludedRooms = null);

public sealed record PlacementVerdict(PlacementVerdictKind Kind, string? RoomName)
{
    public static PlacementVerdict Place(string roomName) => new(PlacementVerdictKind.Place, roomName);
    public static PlacementVerdict Start(string roomName) => new(PlacementVerdictKind.Start, roomName);
    /// <summary>
    /// Wait carries no room, so one shared instance serves every caller.
    /// </summary>
    public static PlacementVerdict Wait { get; } = new(PlacementVerdictKind.Wait, null);
}
