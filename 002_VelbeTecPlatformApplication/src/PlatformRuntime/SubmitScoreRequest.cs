/*
 * Records for a player's score submission and its reply, where Deduped defaults to false.
 */
namespace VelbeTec.Platform.Application.PlatformRuntime;

public sealed record SubmitScoreRequest(string PlayerId, long Score, object? Metadata);
public sealed record SubmitScoreResponse(bool Ok, bool Deduped = false);
