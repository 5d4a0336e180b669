/*
 * Immutable records carry one write request against one record of an entity in a project
 * environment, with optional field values, numeric deltas, an expected revision and owner details,
 * plus the stored state, a client view that adds revision and dirty flags, and a bare
 * epoch-plus-revision stamp. State and view share one deletion rule based on Fields being null.
 * Record equality compares the dictionary members by reference, not by content.
 */
namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>
/// 权威写入口: 一次请求仅携带一条 mutation。
/// </summary>
public sealed record AuthorityMutation(string ProjectId,
                                       string Env,
                                       string Entity,
                                       string RecordId,
                                       AuthorityOperationKind Kind,
                                       IReadOnlyDictionary<string, object>? Fields = null,
                                       IReadOnlyDictionary<string, long>? Deltas = null,
                                       long? ExpectedRevision = null,
                                       string? ActingPlayerId = null,
                                       bool OwnerBypass = false,
                                       string? NewOwnerPlayerId = null);

/// <summary>权威态。</summary>
public sealed record AuthorityState(string EntityId,
                                    string RecordId,
                                    IReadOnlyDictionary<string, object>? Fields,
                                    string OwnerPlayerId,
                                    DateTime? CreatedAt = null,
                                    DateTime? UpdatedAt = null,
                                    IReadOnlyDictionary<string, object>? DeletedSnapshot = null)
{
    /// <summary>逻辑删除墓碑。</summary>
    public bool Deleted => Fields is null;
}

/// <summary>客户端只读投影视图。</summary>
public sealed record AuthorityView(string RecordId,
                                   IReadOnlyDictionary<string, object>? Fields,
                                   string OwnerPlayerId,
                                   long Revision,
                                   bool Dirty,
                                   DateTime? CreatedAt,
                                   DateTime? UpdatedAt,
                                   IReadOnlyDictionary<string, object>? DeletedSnapshot = null)
{
    /// <summary>
    /// Mirrors AuthorityState.Deleted: a view whose Fields is an empty dictionary reports false,
    /// while one with null Fields reports true even when DeletedSnapshot holds entries.
    /// </summary>
    public bool Deleted => Fields is null;
}

/// <summary>仅版本戳(Epoch+Revision)，不含聚合内容。</summary>
public sealed record AuthorityRevisionMark(string Epoch, long Revision, bool Deleted);
