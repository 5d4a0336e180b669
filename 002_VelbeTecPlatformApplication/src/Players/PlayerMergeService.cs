/*
 * Immutable records for player merging and device bans. They carry request inputs and ban data but
 * no behaviour.
 */
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerMergeOperatorRequest(string AbsorbedPlayerId);

/// <summary>
/// LiftedAt and LiftedBy are nullable, so a ban can be represented without lift details.
/// </summary>
public sealed record DeviceBanDto(
    string Id,
    string ProjectId,
    string Env,
    string FingerprintHash,
    string? Ip,
    string OriginatingPlayerId,
    UserRefDto Actor,
    string Reason,
    DateTime BannedAt,
    DateTime? LiftedAt,
    UserRefDto? LiftedBy
);

public sealed record DeviceBanLiftRequest(string DeviceBanId, string Reason);
