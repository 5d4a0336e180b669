/*
 * Stores a named view of one table with its filters, sort order and hidden columns. By default it
 * has a system owner and a fixed colour, and it is not shared.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Schemas;

public class SavedView : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string TableId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string OwnerId { get; set; } = "usr_system";
    public string Color { get; set; } = "#94928a";
    public bool IsShared { get; set; }
    public List<SavedViewFilter> Filters { get; set; } = new();
    public List<SavedViewSort> Sort { get; set; } = new();
    public List<string> HiddenColumns { get; set; } = new();
}

/// <summary>
/// Filter operands are stored as JSON text. A second operand slot sits beside the first, and the
/// operator defaults to eq.
/// </summary>
public class SavedViewFilter
{
    public string Field { get; set; } = string.Empty;
    public string Op { get; set; } = "eq";
    public string? ValueJson { get; set; }
    public string? Value2Json { get; set; }
}
