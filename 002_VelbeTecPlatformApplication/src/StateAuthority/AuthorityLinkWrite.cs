/*
 * Link request for one entity's record ids in a project and Env, with an optional SingletonSeed.
 */
using VelbeTec.Platform.Domain;

namespace VelbeTec.Platform.Application.StateAuthority;

public sealed record AuthorityLinkWrite(
    string ProjectId,
    string Env,
    string Entity,
    IReadOnlyList<string> RecordIds,
    IReadOnlyDictionary<string, object?>? SingletonSeed = null);
