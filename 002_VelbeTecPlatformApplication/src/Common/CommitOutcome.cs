/*
 * Two-valued result of a commit attempt: it either committed or aborted.
 */
namespace VelbeTec.Platform.Application.Common;

public enum CommitOutcome
{
    Committed,
    Aborted,
}
