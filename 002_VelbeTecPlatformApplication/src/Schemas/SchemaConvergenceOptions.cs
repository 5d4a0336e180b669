namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// The convergence reconciler's step-retry budget.
///
/// <para>
/// A failing physical step is RETRYABLE: the op is marked
/// <c>failed_needs_operator</c> only after the SAME step has failed this many
/// attempts.
/// </para>
///
/// <para>
/// <b>Why a bound at all.</b> A truly unapplyable step fails FOREVER, and with
/// no bound that means a wedged apply worker and a hot retry loop that never
/// surfaces. The bound turns "stuck" into an explicit operator state.
/// </para>
/// </summary>
public sealed record SchemaConvergenceOptions(int MaxStepAttempts)
{
    /// <summary>Configuration key. Unset = <see cref="Default"/>.</summary>
    public const string ConfigKey = "Schema:MaxConvergeAttempts";

    /// <summary>
    /// With three attempts, the op moves to failed_needs_operator when the same step fails for the
    /// third time.
    /// </summary>
    public static SchemaConvergenceOptions Default { get; } = new(3);

    /// <summary>
    /// Strict parse — a blank value is the explicit "use the default",
    /// anything else must be a positive whole number or this throws. A
    /// zero/negative budget would mean "no step is ever attempted", silently
    /// terminating every op in <c>failed_needs_operator</c> before it could
    /// start — a silent misconfiguration that must not be swallowed into a
    /// default.
    /// </summary>
    public static SchemaConvergenceOptions FromConfiguration(string? configured)
    {
        // Only blank means "use the default". A present but bad value is never replaced by 3; it
        // throws below.
        if (string.IsNullOrWhiteSpace(configured))
            return Default;

        // int.TryParse also rejects '2.5' and values beyond int range, so those throw rather than
        // being rounded or clamped.
        if (!int.TryParse(configured, out var n) || n <= 0)
            throw new InvalidOperationException(
                $"{ConfigKey}='{configured}' is not a positive whole number of attempts. " +
                "Zero or fewer would mean no physical step is ever attempted, so every schema operation " +
                "would end in failed_needs_operator while the key appeared to configure a retry budget.");

        // Example: '5' lets the same step fail five times before the op ends in
        // failed_needs_operator.
        return new SchemaConvergenceOptions(n);
    }
}
