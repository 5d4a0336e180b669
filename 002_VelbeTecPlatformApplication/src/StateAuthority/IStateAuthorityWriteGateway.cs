namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>The operation kinds of an authoritative state write.</summary>
public enum AuthorityOperationKind
{
    /// <summary>
    /// Separate from AuthorityBulkWriteKind even though Create and Upsert match. The third members
    /// differ (Patch versus Seed), so never cast between the two by value.
    /// </summary>
    Create,
    Upsert,
    Patch,
    Increment,
    Delete,
    ReassignOwner
}

/// <summary>The kinds of an authoritative bulk write.</summary>
public enum AuthorityBulkWriteKind
{
    /// <summary>
    /// Seed exists only as a bulk kind. Single operations add Patch, Increment, Delete and
    /// ReassignOwner instead.
    /// </summary>
    Create,
    Upsert,
    Seed
}

/// <summary>The outcome of an authoritative write. Anything unproven is Rejected.</summary>
public enum AuthorityOutcome { Accepted, Pending, Rejected }

/// <summary>A machine's state in the authority lease.</summary>
public enum AuthorityLeaseState { Contender, Owner, Retired }

/// <summary>Why this machine no longer owns the authority lease. Drained is the graceful hand-back;
/// TakenOver is the election of another owner.</summary>
public enum AuthorityHandoverKind { Drained, TakenOver }
