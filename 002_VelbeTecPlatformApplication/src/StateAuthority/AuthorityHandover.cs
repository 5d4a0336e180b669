using System;
using System.Collections.Generic;

namespace VelbeTec.Platform.Application.StateAuthority
{
    /// <summary>
    /// A point-identity instance as the handover names it: the exact RelationalStamp
    /// four-tuple plus revision.
    /// </summary>
    public sealed record AuthorityObjectRef(
        string ProjectId,
        string Env,
        string EntityId,
        string RecordId,
        long Revision);

    /// <summary>
    /// One named local instance that is resident and not provably Persisted, or whose save
    /// failed. Never an aggregate count: the handover names instances.
    /// </summary>
    public sealed record AuthorityUnsavedObject(
        AuthorityObjectRef Ref,
        long PersistedRevision,
        string LastError,
        AuthorityState State);

    /// <summary>
    /// The drain barrier's answer: dirty AND quarantined are both reported; clean means zero on
    /// both lists.
    /// </summary>
    public sealed record AuthorityDrainReport(
        IReadOnlyList<AuthorityUnsavedObject> Unsaved,
        IReadOnlyList<AuthorityUnsavedObject> Blocked)
    {
        /// <summary>
        /// Quarantined items count against cleanliness just as dirty ones do, so a report whose
        /// only entry is in Blocked is still not clean. Two empty lists give true.
        /// </summary>
        public bool Clean => Unsaved.Count == 0 && Blocked.Count == 0;
    }

    /// <summary>
    /// The explicit handover receipt: a fresh, never-shared, non-consumable epoch plus a
    /// generation strictly greater than before. Unsaved work is transferred NAMED (Carried) or
    /// carried by provenance; it is never silently erased.
    /// </summary>
    public sealed record AuthorityHandover(
        string Epoch,
        long Generation,
        IReadOnlyList<AuthorityUnsavedObject> Lost,
        IReadOnlyList<AuthorityUnsavedObject> Quarantine,
        IReadOnlyList<AuthorityUnsavedObject> Carried)
    {
        /// <summary>
        /// Carried is left out on purpose: carried work is handed over by name and not lost, so it
        /// does not make the handover unclean. For example, Lost 0, Quarantine 0 and Carried 3
        /// gives Clean true, while a single quarantined item gives false. A null list throws here
        /// rather than counting as empty.
        /// </summary>
        public bool Clean => Lost.Count == 0 && Quarantine.Count == 0;

        /// <summary>
        /// How many objects a handover record lists by name before summarising the remainder:
        /// a record names a handful, never an unbounded blob.
        /// </summary>
        public const int MaxListedObjects = 100;
    }

    /// <summary>
    /// One explicit handover as the attached wire carries it
    /// (<c>StateAuthoritiesReplyBody.Handover</c>): which kind of event bumped the vector,
    /// whether the superseded state was clean, and — when it was not — the NAMED losses (lost
    /// instances, quarantined object ids, carried object ids), so an operator sees exactly what
    /// the fence names. Unsaved work is transferred named, carried by provenance, or refused;
    /// it is never silently erased. A consumer version ignorant of this shape tolerates its
    /// absence (the body's existing forward-compatibility rule).
    /// </summary>
    public sealed record AuthorityHandoverRecord(
        AuthorityHandoverKind Kind,
        long Generation,
        string Epoch,
        bool Clean,
        int? Lost,
        int Quarantined,
        IReadOnlyList<AuthorityObjectRef> LostObjects,
        DateTime At,
        int Carried = 0);
}
