/*
 * Tracks one uploaded file: its kind, name, size, storage key, content type and status, which
 * starts as pending. It also keeps an optional checksum with its algorithm name, an expiry, a
 * completion time and a URL.
 */
namespace VelbeTec.Platform.Domain.Uploads;

public class Upload : Common.Entity
{
    public string Kind { get; set; } = "misc";
    public string Filename { get; set; } = string.Empty;
    public long SizeBytes { get; set; }
    public string ObjectKey { get; set; } = string.Empty;
    public string ContentType { get; set; } = "application/octet-stream";
    public string Status { get; set; } = "pending";
    public string? Checksum { get; set; }
    public string? ChecksumAlgorithm { get; set; }
    /// <summary>
    /// ExpiresAt is not nullable, unlike CompletedAt, so every upload carries an expiry.
    /// </summary>
    public DateTime ExpiresAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public string? Url { get; set; }
}
