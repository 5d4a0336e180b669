namespace VelbeTec.Platform.Application.Matchmaking.Placement;

/// <summary>Who may be placed in a room (stored as <c>open</c>).</summary>
public enum PlacementAccessMode
{
    Open,
}

/// <summary>How a placement ranks candidate rooms (stored as <c>fill_first</c>, <c>even</c>, <c>random</c>).</summary>
public enum PlacementFillStrategy
{
    FillFirst,
    Even,
    Random,
}

/// <summary>What a search that runs past its timeout ends as (stored as <c>not_found</c>).</summary>
public enum PlacementOnTimeout
{
    NotFound,
}

/// <summary>A placement decision: place in a room, start a new one, or wait.</summary>
public enum PlacementVerdictKind
{
    Place,
    Start,
    Wait,
}

/// <summary>A room's placement state (wire names <c>open</c>, <c>full</c>, <c>self_closed</c>,
/// <c>draining</c>, <c>session_closing</c>).</summary>
public enum RoomPlacementState
{
    Open,
    Full,
    SelfClosed,
    Draining,
    SessionClosing,
}
