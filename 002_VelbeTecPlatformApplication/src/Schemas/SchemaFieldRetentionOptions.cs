using System;

namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// Configuration for the field-deletion rollback window (FR-6).
/// </summary>
public sealed record SchemaFieldRetentionOptions(TimeSpan Window)
{
    /// <summary>The configuration key whose value is read as a whole number of days.</summary>
    public const string ConfigKey = "Schema:FieldRetentionWindowDays";

    /// <summary>
    /// The default retention window (FR-6).
    /// </summary>
    public static SchemaFieldRetentionOptions Default { get; } = new(TimeSpan.FromDays(7));

    /// <summary>
    /// Builds options from a configured day count. A missing or blank value resolves to
    /// <see cref="Default"/>; a non-numeric, zero or negative value is rejected rather than silently
    /// replaced, because a zero window would mean a field's deletion finalizes immediately and the
    /// retention promise FR-6 ships with would be disabled without anyone noticing.
    /// </summary>
    public static SchemaFieldRetentionOptions FromConfiguration(string? configured)
    {
        // A blank or whitespace-only setting falls back to the 7-day Default instead of being
        // rejected.
        if (string.IsNullOrWhiteSpace(configured)) return Default;
        // Fractional values such as "1.5" and values too large for an int fail the parse. Like
        // zero or negative counts, they throw at startup.
        if (!int.TryParse(configured, out var days) || days <= 0)
            throw new InvalidOperationException(
                $"{ConfigKey}='{configured}' is not a positive whole number of days. A zero or negative " +
                $"retention window would finalize a field's deletion immediately, which disables the " +
                $"rollback window FR-6 requires while appearing to configure it.");
        // For example, "14" gives a 14-day window.
        return new SchemaFieldRetentionOptions(TimeSpan.FromDays(days));
    }
}
