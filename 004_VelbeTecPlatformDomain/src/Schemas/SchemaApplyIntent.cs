/*
 * Records one schema apply or teardown operation for a project environment as a list of steps,
 * together with an overall status and a lease. The nested Kinds and Statuses constants give the
 * string values that Kind and Status hold. The intent starts as an apply in the pending status,
 * and each step keeps its own status and attempt count, so the steps can be tracked one by one
 * apart from the whole intent.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Schemas;

public class SchemaApplyIntent : Entity, IProjectScoped
{
    public static class Kinds
    {
        public const string Apply = "apply";
        public const string TeardownEntity = "teardown_entity";
        public const string TeardownPart = "teardown_part";
    }

    public static class Statuses
    {
        public const string Pending = "pending";
        public const string Converging = "converging";
        public const string Converged = "converged";
        public const string FailedNeedsOperator = "failed_needs_operator";
    }

    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string OperationId { get; set; } = string.Empty;
    public string Kind { get; set; } = Kinds.Apply;
    public List<SchemaApplyStep> Steps { get; set; } = new();
    public string Status { get; set; } = Statuses.Pending;
    /// <summary>
    /// The lease pair names who holds the intent and until when. Both stay null until they are set.
    /// </summary>
    public string? LeaseOwner { get; set; }
    public DateTime? LeaseExpiresAt { get; set; }
    /// <summary>
    /// ConvergedAt is nullable and is separate from Status, which can hold the converged value on
    /// its own.
    /// </summary>
    public DateTime? ConvergedAt { get; set; }
}

/// <summary>
/// One step of an intent. It names the element it acts on and an operation from Ops, and the old
/// and new names carry the values the rename operations need.
/// </summary>
public class SchemaApplyStep
{
    public static class Ops
    {
        public const string RenameStorage = "rename_storage";
        public const string RenameField = "rename_field";
        public const string DropStorage = "drop_storage";
        public const string DropField = "drop_field";
        public const string RetypeField = "retype_field";
        public const string Converge = "converge";
    }

    public static class Statuses
    {
        public const string Pending = "pending";
        public const string Done = "done";
        public const string Failed = "failed";
    }

    public string StepId { get; set; } = string.Empty;
    public string ElementId { get; set; } = string.Empty;
    public string Op { get; set; } = string.Empty;
    public string? OldName { get; set; }
    public string? NewName { get; set; }
    public string Status { get; set; } = Statuses.Pending;
    /// <summary>
    /// Attempts counts the tries at this step, and Error holds failure text beside the failed
    /// status.
    /// </summary>
    public int Attempts { get; set; }
    public string? Error { get; set; }
}
