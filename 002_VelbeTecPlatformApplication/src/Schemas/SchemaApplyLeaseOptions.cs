namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// How long an apply worker holds an environment's schema-apply lease.
///
/// <para>
/// <b>Why the default is 10 minutes.</b> The window should comfortably exceed any
/// plausible gap between renewals of the lease. A lease held by a crashed applier
/// lapses on its own within a window, so a longer window costs nothing but a
/// slightly later recovery.
/// </para>
/// </summary>
public sealed record SchemaApplyLeaseOptions(TimeSpan Ttl)
{
    /// <summary>Configuration key, in seconds. Unset = <see cref="Default"/>.</summary>
    public const string ConfigKey = "Schema:ApplyLeaseSeconds";

    /// <summary>A ten-minute lease.</summary>
    public static SchemaApplyLeaseOptions Default { get; } = new(TimeSpan.FromMinutes(10));

    /// <summary>
    /// Strict parse. A blank value is the explicit "use the default"; anything else must be
    /// a positive whole number of seconds, or this THROWS.
    ///
    /// <para>A zero or negative window must never become a working configuration.
    /// <c>Ttl &lt;= 0</c> would make every in-flight apply immediately stealable and would
    /// disable the guard while appearing to configure it.</para>
    /// </summary>
    public static SchemaApplyLeaseOptions FromConfiguration(string? configured)
    {
        // Only a blank value falls back to the default. A present but non-numeric or non-positive
        // value is never swapped for the default; it throws below.
        if (string.IsNullOrWhiteSpace(configured))
            return Default;

        // int.TryParse also fails on fractions such as '1.5' and on values beyond int range, so
        // those throw instead of being rounded or clamped.
        if (!int.TryParse(configured, out var seconds) || seconds <= 0)
            throw new InvalidOperationException(
                $"{ConfigKey}='{configured}' is not a positive whole number of seconds. A zero or negative apply lease " +
                "would make every in-flight apply immediately stealable, which disables the single-apply-per-environment guard " +
                "while appearing to configure it.");

        // Example: '600' gives a 600-second lease, the same ten minutes as Default.
        return new SchemaApplyLeaseOptions(TimeSpan.FromSeconds(seconds));
    }
}
