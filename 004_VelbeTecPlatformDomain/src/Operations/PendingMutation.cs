using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Operations;

/// <summary>The single human-settled pending layer (docs/pending-mutation-registry.md).
/// One collection only — unit: project / env / project.member.</summary>
public class PendingMutation : Entity
{
    public string ResourceKind { get; set; } = string.Empty;  // project | env | project_member
    public string ResourceId { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty;          // create | update | archive | delete | …
    /// <summary>
    /// The change settles after CommitAfter unless it is undone first. Once committed or undone,
    /// that settles it; at most one of CommittedAt and UndoneAt is expected to be set.
    /// </summary>
    public DateTime CommitAfter { get; set; }
    public DateTime? CommittedAt { get; set; }
    public DateTime? UndoneAt { get; set; }
}
