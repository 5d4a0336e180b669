/*
 * Immutable records for state-authority calls: an operation result with optional revision, state,
 * rejection and errors, the caller's scope and context, and entity metadata wrapped around a table
 * definition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using VelbeTec.Platform.Domain.Schemas;

namespace VelbeTec.Platform.Application.StateAuthority;

public sealed record AuthorityResult(
    string OperationId,
    string Epoch,
    AuthorityOutcome Outcome,
    long? Revision = null,
    AuthorityState? State = null,
    AuthorityRejection? Rejection = null,
    string? Detail = null,
    IReadOnlyDictionary<string, string[]>? Errors = null,
    bool Created = false,
    string? ProblemCode = null)
{
    /// <summary>
    /// Null when Revision is null; the invariant culture keeps the text the same on every machine,
    /// so 1234 formats as "1234" with no group separators.
    /// </summary>
    public string? RevisionText => Revision?.ToString(System.Globalization.CultureInfo.InvariantCulture);
}

public sealed record AuthorityScope(string Principal, string ProjectId, string Env);

public sealed record AuthorityContext(string Epoch, string RetrySession, TimeSpan RemainingWindow);

public sealed record AuthorityEntityInfo(
    TableDefinition Definition,
    string Env,
    IReadOnlySet<string> InlineFields,
    bool PlayerOwned,
    IReadOnlyList<AuthorityUniqueField>? UniqueFields = null)
{
    /// <summary>
    /// Read from Definition on each access, so it always matches the table definition's project.
    /// </summary>
    public string ProjectId => Definition.ProjectId;

    public string EntityId => Definition.Id;
}
