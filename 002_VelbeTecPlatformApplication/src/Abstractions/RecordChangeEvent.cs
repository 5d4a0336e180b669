/*
 * Defines immutable records that describe a single record change. RecordChangeEvent carries the
 * write's identity, operation and field values, plus optional metadata that can include a
 * DeleteWherePredicate built from DeleteWhereClause filters. The trailing parameters have
 * defaults, so callers need only pass the leading ones.
 */
using System;
using System.Collections.Generic;

namespace VelbeTec.Platform.Application.Abstractions
{
    /// <summary>
    /// Generated record equality compares Fields and PreviousFields with their own Equals, which
    /// for a Dictionary checks identity rather than contents.
    /// </summary>
    public sealed record RecordChangeEvent(
        RecordWriteOrigin Origin,
        string ProjectId,
        string Env,
        string EntityId,
        string EntityName,
        string RecordId,
        RecordChangeOp Op,
        string BusinessKeyField,
        string BusinessKey,
        IReadOnlyDictionary<string, object> Fields,
        bool HasNonPrimitiveFields,
        RecordChangeScope Scope = RecordChangeScope.All,
        string? OriginConnection = null,
        RecordChangeDelivery Delivery = RecordChangeDelivery.Persisted,
        RecordReadAuthority? ReadAuthority = null,
        bool CoveredByDeleteWhere = false,
        DeleteWherePredicate? DeleteWhere = null,
        long? Version = null,
        bool TableDropped = false,
        string? AuthorityEpoch = null,
        long? AuthorityRevision = null,
        IReadOnlyDictionary<string, object>? PreviousFields = null,
        string? OriginTriggerId = null,
        bool BulkDeletion = false)
    {
        public const string SingletonBusinessKey = "\0__singleton__";

        /// <summary>
        /// Marker previous-image value: the row did not exist before the write.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, object> RowDidNotExist =
            new Dictionary<string, object>(StringComparer.Ordinal);
    }

    /// <summary>
    /// Op and Value are held as given; Value may be null.
    /// </summary>
    public sealed record DeleteWhereClause(string Field, string Op, object? Value);

    /// <summary>
    /// CutoffRevision and OperationId default to null, so callers may omit them.
    /// </summary>
    public sealed record DeleteWherePredicate(
        IReadOnlyList<DeleteWhereClause> Filter,
        long Before,
        int Deleted,
        long? CutoffRevision = null,
        string? OperationId = null);
}
