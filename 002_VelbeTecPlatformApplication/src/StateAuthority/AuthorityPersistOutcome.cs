/*
 * Lists the three possible results of a persist attempt.
 */
namespace VelbeTec.Platform.Application.StateAuthority;

public enum AuthorityPersistOutcome
{
    Applied,
    AlreadyCurrent,
    Refused,
}
