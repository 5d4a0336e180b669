/*
 * Summary for one entity: its Id and name, Read and OnPlayerDelete as strings, and a 64-bit Count.
 */
namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerOwnedRecordsSummaryDto(string EntityId, string Entity, string Read, string OnPlayerDelete,
                                             long Count);
