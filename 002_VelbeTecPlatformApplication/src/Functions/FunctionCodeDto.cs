/*
 * Describes deployed function code: its files together with the commit SHA and deployment time.
 */
namespace VelbeTec.Platform.Application.Functions;

public sealed record FunctionCodeDto(IReadOnlyList<CodeFileDto> Files, string CommitSha, DateTime DeployedAt);
