using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace VelbeTec.Platform.Application.Players;

/// <summary>Public slice of a candidate player (no internal lifecycle metadata required by tests).</summary>
public sealed record PrunablePlayerDto(string Id, DateTime? LastSeen);

/// <summary>
/// Total is a long kept apart from Data, so it need not equal the number of listed players.
/// </summary>
public sealed record AnonymousPruneCandidatesDto(
    DateTime InactiveBefore,
    int RetentionDays,
    long Total,
    IReadOnlyList<PrunablePlayerDto> Data);

/// <summary>Input for the prune must include an explicit cap so operators cannot rely on an unbounded default.</summary>
public sealed record AnonymousPruneRequest(int? Max);

/// <summary>
/// Removed and Skipped are int counts for one run; Remaining is a long, like Total in the
/// candidates listing.
/// </summary>
public sealed record AnonymousPruneResultDto(
    DateTime InactiveBefore,
    int RetentionDays,
    int Removed,
    int Skipped,
    long Remaining);

/// <summary>
/// Name and Email may be null, so consumers must handle their absence.
/// </summary>
public sealed record VerifiedProviderIdentity(
    string ProjectId,
    string Env,
    string Provider,
    string Subject,
    string? Name,
    string? Email);
