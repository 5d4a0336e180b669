using System;
using System.Collections.Generic;

namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>
/// The session, memory and persistence limits the state authority acts by. Validated in full at registration,
/// like the timing rule: a missing or out-of-range limit fails startup rather than becoming a default, and the
/// relations between the limits are checked once, so nothing downstream repeats the arithmetic.
/// </summary>
public sealed record StateAuthorityLimits(
    TimeSpan RetrySessionDuration,
    int MaxOperationsPerSession,
    int MaxRegistryEntries,
    int MaxDirtyObjects,
    int MaxCachedObjects,
    TimeSpan PersistRetryDelay,
    TimeSpan DurableWriteTimeout)
{
    /// <summary>
    /// Prefix of every error message, so each message names the configuration path it came from, as
    /// in "StateAuthority:Limits:MaxDirtyObjects must be positive."
    /// </summary>
    private const string Section = "StateAuthority:Limits";

    public static StateAuthorityLimits From(StateAuthorityLimitOptions options)
    {
        // All problems are gathered before anything is thrown, so one failed startup lists every
        // missing or invalid value rather than only the first.
        var errors = Validate(options);
        if (errors.Count > 0)
        {
            throw new StateAuthorityConfigurationException(errors);
        }

        // The null-forgiving reads depend on Validate: an empty error list means all seven values
        // are present.
        return new StateAuthorityLimits(
            options.RetrySessionDuration!.Value,
            options.MaxOperationsPerSession!.Value,
            options.MaxRegistryEntries!.Value,
            options.MaxDirtyObjects!.Value,
            options.MaxCachedObjects!.Value,
            options.PersistRetryDelay!.Value,
            options.DurableWriteTimeout!.Value);
    }

    /// <summary>
    /// Every problem with the raw limits, in order, empty when they are usable. The conditions, which must all
    /// hold for the authority to run without losing or refusing mutations that could have been served:
    /// <list type="bullet">
    /// <item>Every value is present and positive.</item>
    /// <item>
    /// <see cref="StateAuthorityLimitOptions.MaxOperationsPerSession"/> does not exceed
    /// <see cref="StateAuthorityLimitOptions.MaxRegistryEntries"/>. A single session able to fill the registry
    /// would let one request evict other sessions' state.
    /// </item>
    /// <item>
    /// <see cref="StateAuthorityLimitOptions.MaxDirtyObjects"/> does not exceed
    /// <see cref="StateAuthorityLimitOptions.MaxCachedObjects"/>. Dirty state is never evicted, so a dirty
    /// limit above the cached limit could never all fit and mutations would be refused while clean entries
    /// still had room to be released.
    /// </item>
    /// </list>
    /// </summary>
    public static IReadOnlyList<string> Validate(StateAuthorityLimitOptions options)
    {
        var errors = new List<string>();
        Positive(options.RetrySessionDuration, nameof(options.RetrySessionDuration), errors);
        Positive(options.PersistRetryDelay, nameof(options.PersistRetryDelay), errors);
        Positive(options.DurableWriteTimeout, nameof(options.DurableWriteTimeout), errors);

        Positive(options.MaxOperationsPerSession, nameof(options.MaxOperationsPerSession), errors);
        Positive(options.MaxRegistryEntries, nameof(options.MaxRegistryEntries), errors);
        Positive(options.MaxDirtyObjects, nameof(options.MaxDirtyObjects), errors);
        Positive(options.MaxCachedObjects, nameof(options.MaxCachedObjects), errors);

        // Relations are checked only once every value is present and positive. A lifted comparison
        // with a null operand is false, so a missing value would otherwise go unreported by the
        // checks below.
        if (errors.Count > 0)
        {
            return errors;
        }

        // Equality is allowed: 50 operations per session against 50 registry entries passes, and
        // 51 fails.
        if (options.MaxOperationsPerSession > options.MaxRegistryEntries)
        {
            errors.Add(
                $"{Section}: MaxOperationsPerSession must not exceed MaxRegistryEntries.");
        }

        if (options.MaxDirtyObjects > options.MaxCachedObjects)
        {
            errors.Add(
                $"{Section}: MaxDirtyObjects must not exceed MaxCachedObjects; dirty state is never evicted.");
        }

        return errors;
    }

    /// <summary>
    /// A null value and a non-positive value get different messages. Zero and negative durations
    /// both count as not positive.
    /// </summary>
    private static void Positive(TimeSpan? value, string name, List<string> errors)
    {
        if (value is null)
        {
            errors.Add($"{Section}:{name} is required; there is no default.");
        }
        else if (value <= TimeSpan.Zero)
        {
            errors.Add($"{Section}:{name} must be positive.");
        }
    }

    /// <summary>
    /// The same rule applies to counts: 0 is rejected, and 1 is the smallest accepted value.
    /// </summary>
    private static void Positive(int? value, string name, List<string> errors)
    {
        if (value is null)
        {
            errors.Add($"{Section}:{name} is required; there is no default.");
        }
        else if (value <= 0)
        {
            errors.Add($"{Section}:{name} must be positive.");
        }
    }
}
