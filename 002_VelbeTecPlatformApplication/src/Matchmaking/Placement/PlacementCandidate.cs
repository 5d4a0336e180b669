using System.Text.Json;

namespace VelbeTec.Platform.Application.Matchmaking.Placement;

/// <summary>Keyed room-record fields of a candidate room: name, occupancy,
/// reservations, capacity, open/drain state, registration time, attributes and region.</summary>
public sealed record CandidateRoom(
    string RoomName,
    int Players,
    int ActiveReservations,
    int Capacity,
    bool Open,
    bool Draining,
    DateTimeOffset? DrainUntil,
    DateTimeOffset? RegisteredAt,
    string State,
    bool ReservationOnly,
    JsonElement? Attributes = null,
    string? Region = null);

/// <summary>The normalized find_lobby-equivalent inputs.</summary>
public sealed record PlacementRequest(
    RoomScope Scope,
    string PlayerId,
    string? AffinityRoomName,
    double RequestAgeSeconds,
    string? MintedRoomName,
    bool IsReturningParticipant = false);
