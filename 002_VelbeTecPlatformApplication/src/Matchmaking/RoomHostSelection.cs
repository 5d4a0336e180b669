namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Which long-running room host can take the next room. Two identities name a host's live connection:
/// the <em>machine</em> and the <em>process launch</em>. A room belongs to whichever its entry carries.
/// </summary>
public static class RoomHostSelection
{
    /// <summary>Whether a live entry lives in the instance asking — by its machine or its own identity.</summary>
    public static bool RunsOn(RoomEntry room, string instanceId)
        => room.InstanceId == instanceId || room.MachineId == instanceId;

    /// <summary>How many live, non-closing rooms currently run on an instance.</summary>
    public static int LoadOf(string instanceId, IReadOnlyList<RoomEntry> liveRooms)
        => liveRooms.Count(r => RunsOn(r, instanceId) && !r.Closing);

    /// <summary>
    /// The instances in order of fewest live rooms.
    /// </summary>
    public static IEnumerable<string> OrderByLoad(
        IEnumerable<string> instanceIds,
        IReadOnlyList<RoomEntry> liveRooms)
        => instanceIds.OrderBy(id => LoadOf(id, liveRooms));

    /// <summary>A single hint, for callers that cannot fall through to the next machine.</summary>
    public static string LeastLoaded(
        IReadOnlyList<string> eligibleInstanceIds,
        IReadOnlyList<RoomEntry> liveRooms,
        string? region)
    {
        // Region is inferred only from rooms already running on an instance, so an idle instance
        // never counts as in-region.
        if (region is not null)
        {
            var inRegion = eligibleInstanceIds
                .Where(id => liveRooms.Any(r => RunsOn(r, id) && r.Region == region))
                .ToList();
            if (inRegion.Count > 0)
                return OrderByLoad(inRegion, liveRooms).First();
        }

        // First() throws when eligibleInstanceIds is empty. OrderBy is stable, so ties keep input
        // order.
        return OrderByLoad(eligibleInstanceIds, liveRooms).First();
    }
}
