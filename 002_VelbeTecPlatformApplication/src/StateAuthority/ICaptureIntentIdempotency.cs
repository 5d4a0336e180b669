/*
 * Immutable records: a per-record change mark with revision, deletion flag and deleted snapshot,
 * and a publication revision pair.
 */
using System.Collections.Generic;
using VelbeTec.Platform.Application.StateAuthority;

namespace VelbeTec.Platform.Application.StateAuthority;

public sealed record AuthorityChangeMark(string RecordId, long Revision, bool Deleted, IReadOnlyDictionary<string, object> DeletedSnapshot);

public sealed record AuthorityPublication(long LastAssigned, long? OldestUnpublished);
