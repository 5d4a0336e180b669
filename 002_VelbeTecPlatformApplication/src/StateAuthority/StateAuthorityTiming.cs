namespace VelbeTec.Platform.Application.StateAuthority
{
    /// <summary>
    /// The validated timing inputs of a State Authority domain.
    /// This is the only shape that reaches the protocol; raw options never do.
    /// </summary>
    /// <remarks>
    /// The lease and its two neighbours share no single unit: the lease runs on an
    /// owner clock and the takeover wait on a Coordinator clock, the correspondence
    /// between them is what the two rate-drift terms express. Holding that
    /// correspondence in one unit is exactly where the protocol could fail open, so
    /// every duration is a <see cref="TimeSpan"/> and the inequality below compares
    /// them in milliseconds.
    /// </remarks>
    public sealed record StateAuthorityTiming
    {
        private const string SectionName = "StateAuthority";

        /// <summary>
        /// A with-expression copies through this constructor and then applies init setters, so its
        /// result is not passed through Validate again.
        /// </summary>
        private StateAuthorityTiming(StateAuthorityTiming original)
        {
            OwnerValidity = original.OwnerValidity;
            TakeoverWait = original.TakeoverWait;
            SafetyMargin = original.SafetyMargin;
            ClockRateError = original.ClockRateError;
            RenewInterval = original.RenewInterval;
            CoordinatorTimeout = original.CoordinatorTimeout;
        }

        /// <summary>
        /// Assigns without checking; only From runs Validate before building an instance.
        /// </summary>
        public StateAuthorityTiming(TimeSpan OwnerValidity, TimeSpan TakeoverWait, TimeSpan SafetyMargin,
                                    double ClockRateError, TimeSpan RenewInterval, TimeSpan CoordinatorTimeout)
        {
            this.OwnerValidity = OwnerValidity;
            this.TakeoverWait = TakeoverWait;
            this.SafetyMargin = SafetyMargin;
            this.ClockRateError = ClockRateError;
            this.RenewInterval = RenewInterval;
            this.CoordinatorTimeout = CoordinatorTimeout;
        }

        /// <summary>
        /// Lease duration <c>L</c>, as wall time on the owner's clock.
        /// </summary>
        public TimeSpan OwnerValidity { get; init; }

        /// <summary>
        /// Takeover wait <c>W</c>, as wall time on the Coordinator's clock.
        /// </summary>
        public TimeSpan TakeoverWait { get; init; }

        /// <summary>Safety margin <c>M</c>.</summary>
        public TimeSpan SafetyMargin { get; init; }

        /// <summary>
        /// Clock rate error bound <c>epsilon</c>: the owner and Coordinator clocks may
        /// disagree by this fraction of elapsed wall time, in either direction.
        /// The one field that is genuinely dimensionless.
        /// </summary>
        /// <remarks>
        /// The owner measures its lease on its own clock and the Coordinator measures
        /// its takeover wait on its own clock. <c>epsilon</c> is the bound on how far
        /// those two accrue against one another, and it is what the two
        /// <c>(1 +/- epsilon)</c> terms of the inequality stand for. Omit this term and
        /// the protocol is unsafe under rate error alone, with no fault in either
        /// process and perfectly synchronized real time.
        /// </remarks>
        public double ClockRateError { get; init; }

        /// <summary>Desired retention renewal interval.</summary>
        public TimeSpan RenewInterval { get; init; }

        /// <summary>Owner-observable timeout around one renewal submission.</summary>
        public TimeSpan CoordinatorTimeout { get; init; }

        /// <summary>
        /// Validates and converts configured options into a protocol-safe timing set.
        /// </summary>
        /// <exception cref="StateAuthorityConfigurationException">
        /// The values are missing, malformed, or violate the ordering invariants.
        /// </exception>
        public static StateAuthorityTiming From(StateAuthorityOptions options)
        {
            // Validate collects every problem first, so one exception lists them all rather than
            // only the first.
            IReadOnlyList<string> errors = Validate(options);
            if (errors.Count > 0)
            {
                throw new StateAuthorityConfigurationException(errors);
            }

            // The null-forgiving reads hold because an empty error list means every required value
            // was present.
            return new StateAuthorityTiming(
                options.OwnerValidity!.Value,
                options.TakeoverWait!.Value,
                options.SafetyMargin!.Value,
                options.ClockRateError!.Value,
                options.RenewInterval!.Value,
                options.CoordinatorTimeout!.Value);
        }

        /// <summary>Lists every configuration problem without throwing.</summary>
        public static IReadOnlyList<string> Validate(StateAuthorityOptions options)
        {
            List<string> errors = new List<string>();
            if (string.IsNullOrWhiteSpace(options.Domain))
            {
                errors.Add("StateAuthority:Domain is required.");
            }

            Require(options.OwnerValidity, nameof(StateAuthorityOptions.OwnerValidity), errors);
            Require(options.TakeoverWait, nameof(StateAuthorityOptions.TakeoverWait), errors);
            Require(options.SafetyMargin, nameof(StateAuthorityOptions.SafetyMargin), errors);
            Require(options.RenewInterval, nameof(StateAuthorityOptions.RenewInterval), errors);
            Require(options.CoordinatorTimeout, nameof(StateAuthorityOptions.CoordinatorTimeout), errors);
            if (options.ClockRateError is null)
            {
                errors.Add("StateAuthority:ClockRateError is required; there is no default.");
            }

            // Stop here when anything is missing: the range checks below read .Value and would
            // throw instead of reporting.
            if (errors.Count > 0)
            {
                return errors;
            }

            TimeSpan ownerValidity = options.OwnerValidity!.Value;
            TimeSpan takeoverWait = options.TakeoverWait!.Value;
            TimeSpan safetyMargin = options.SafetyMargin!.Value;
            double epsilon = options.ClockRateError!.Value;
            TimeSpan renewInterval = options.RenewInterval!.Value;
            TimeSpan coordinatorTimeout = options.CoordinatorTimeout!.Value;

            if (ownerValidity <= TimeSpan.Zero)
            {
                errors.Add("StateAuthority:OwnerValidity must be positive.");
            }

            if (takeoverWait <= TimeSpan.Zero)
            {
                errors.Add("StateAuthority:TakeoverWait must be positive.");
            }

            // Zero is accepted here, unlike the other durations, which must be strictly positive.
            if (safetyMargin < TimeSpan.Zero)
            {
                errors.Add("StateAuthority:SafetyMargin must not be negative.");
            }

            if (renewInterval <= TimeSpan.Zero)
            {
                errors.Add("StateAuthority:RenewInterval must be positive.");
            }

            if (coordinatorTimeout <= TimeSpan.Zero)
            {
                errors.Add("StateAuthority:CoordinatorTimeout must be positive.");
            }

            // Optional: when unset nothing is checked; when set it must lie in (0,
            // MaxShutdownDrainTimeout].
            if (options.ShutdownDrainTimeout is { } drainTimeout &&
                (drainTimeout <= TimeSpan.Zero || drainTimeout > StateAuthorityOptions.MaxShutdownDrainTimeout))
            {
                errors.Add($"{SectionName}:ShutdownDrainTimeout must be positive and at most {StateAuthorityOptions.MaxShutdownDrainTimeout}.");
            }

            // Cannot be expressed as an ordering on a single configured span: it is the correspondence
            // between the two clocks themselves.
            // epsilon must be in [0, 1). One or above, the owner's lease reaches zero before real time
            // does, which is not a fast clock but a stopped one.
            if (double.IsNaN(epsilon) || epsilon < 0 || epsilon >= 1)
            {
                errors.Add("StateAuthority:ClockRateError must be in [0, 1).");
            }

            // The checks below divide by 1 - epsilon and assume positive spans, so they run only
            // once every single value is in range.
            if (errors.Count > 0)
            {
                return errors;
            }

            // Written as a negated greater-than so equality also fails. Example: L = 10 s, epsilon
            // = 0.01, M = 1 s gives 10101 + 1000 = 11101 ms on the right; W = 12 s gives 12000 /
            // 1.01 ≈ 11881 ms and passes, while W = 11.2 s gives ≈ 11089 ms and is rejected.
            if (!(takeoverWait.TotalMilliseconds / (1 + epsilon)
                  > ownerValidity.TotalMilliseconds / (1 - epsilon) + safetyMargin.TotalMilliseconds))
            {
                errors.Add(
                    $"{SectionName}: TakeoverWait/(1+ClockRateError) must exceed "
                    + $"OwnerValidity/(1-ClockRateError) + SafetyMargin "
                    + $"(W={takeoverWait}, L={ownerValidity}, rho={epsilon}, M={safetyMargin}).");
            }

            // A renewal can take a full interval plus a timeout before it completes. Example:
            // renew 3 s + timeout 2 s against L = 10 s passes; 5 s + 5 s equals L and is rejected.
            if (renewInterval + coordinatorTimeout >= ownerValidity)
            {
                errors.Add(
                    $"{SectionName}: RenewInterval + CoordinatorTimeout must be shorter than OwnerValidity "
                    + $"(renew={renewInterval}, timeout={coordinatorTimeout}, L={ownerValidity}); "
                    + "otherwise a healthy owner cannot renew before it expires.");
            }

            return errors;
        }

        /// <summary>
        /// Null means unset; an explicit zero passes here and is judged by the range checks.
        /// </summary>
        private static void Require(TimeSpan? value, string name, List<string> errors)
        {
            if (value is null)
            {
                errors.Add($"StateAuthority:{name} is required; there is no default.");
            }
        }

        /// <summary>
        /// Out parameters follow the public constructor's order, so deconstruction and positional
        /// patterns line up with it.
        /// </summary>
        public void Deconstruct(out TimeSpan OwnerValidity, out TimeSpan TakeoverWait, out TimeSpan SafetyMargin,
                                out double ClockRateError, out TimeSpan RenewInterval, out TimeSpan CoordinatorTimeout)
        {
            OwnerValidity = this.OwnerValidity;
            TakeoverWait = this.TakeoverWait;
            SafetyMargin = this.SafetyMargin;
            ClockRateError = this.ClockRateError;
            RenewInterval = this.RenewInterval;
            CoordinatorTimeout = this.CoordinatorTimeout;
        }
    }
}
