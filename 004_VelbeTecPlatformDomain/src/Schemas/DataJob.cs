/*
 * Holds one data job for a project and entity, which starts by default as an import in the queued
 * status.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Schemas;

public class DataJob : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string EntityId { get; set; } = string.Empty;
    public string Kind { get; set; } = "import";
    public string Status { get; set; } = "queued";
    /// <summary>
    /// The row counts are nullable, so a job that has not reported a count stays distinct from one
    /// that reported zero.
    /// </summary>
    public int? RowsTotal { get; set; }
    public int? RowsImported { get; set; }
    public int? RowsFailed { get; set; }
    public string? UploadId { get; set; }
    public string? Format { get; set; }
    public DateTime? CompletedAt { get; set; }
    public string? Error { get; set; }
}
