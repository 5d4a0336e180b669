namespace VelbeTec.Platform.Application.Provisioning
{
    using VelbeTec.Platform.Domain.Provisioning;

    /// <summary>
    /// A certificate this control plane was given rather than one it issues.
    ///
    /// For a zone issued somewhere else: the aggregator that owns a delegated wildcard issues for
    /// it, and the result is configured here for the pools that reach that aggregator. Pools do
    /// present this name, so it is served like any other, but nothing renews it on a schedule,
    /// because we do not hold the account that asks.
    /// </summary>
    public sealed record IssuedPoolCertificate(
        string CertificateChainPem,
        string PrivateKeyPem,
        DateTime NotAfter);

    /// <summary>
    /// A pool zone's certificate, as held. Empty while we have never issued it.
    ///
    /// The issuance fields are deliberately here rather than on MachinePool: the certificate is
    /// one per cluster, the schedule is one, and mixing them across pools would let one pool's
    /// trouble stand another's certificate up.
    /// </summary>
    public sealed record PoolCertificateRecord
    {
        /// <summary>
        /// Empty until a domain is set. A record can exist holding only failure fields when nothing
        /// has ever been issued.
        /// </summary>
        public string Domain { get; init; } = string.Empty;
        public string? CertificateChainPem { get; init; }
        public string? PrivateKeyPem { get; init; }
        public DateTime? NotAfter { get; init; }
        public DateTime? IssuedAt { get; init; }

        /// <summary>
        /// ServesAt reads none of the fields below, so a record carrying an error still serves for
        /// as long as its certificate does.
        /// </summary>
        public string? LastError { get; init; }
        public DateTime? LastAttemptAt { get; init; }
        public DateTime? NextAttemptAt { get; init; }

        /// <summary>
        /// How many issuances in a row have failed, since the last success.
        /// Nothing is permanent here, so this does not stop retrying. It times the retries: while it is zero a retry waits at
        /// the next tick, and each failure after doubles the wait up to a cap.
        /// </summary>
        public int Failures { get; init; }

        /// <summary>Whether there is a certificate that still serves at the given moment.</summary>
        public bool ServesAt(DateTime now) => !string.IsNullOrEmpty(this.CertificateChainPem)
            && !string.IsNullOrEmpty(this.PrivateKeyPem)
            && this.NotAfter > now;
    }

    /// <summary>The codes an issuance failure is recorded under.</summary>
    public static class PoolCertificateErrors
    {
        /// <summary>The DNS challenge record could not be written.</summary>
        public const string DnsChallengeNotWritten = "dns_challenge_not_written";

        /// <summary>The authority refused the request.</summary>
        public const string AcmeRefused = "acme_refused";

        /// <summary>The authority could not be reached.</summary>
        public const string AcmeUnreachable = "acme_unreachable";

        /// <summary>The order was accepted but the certificate did not come.</summary>
        public const string IssuanceFailed = "issuance_failed";

        /// <summary>Every code above.</summary>
        public static readonly string[] All =
        {
            DnsChallengeNotWritten,
            AcmeRefused,
            AcmeUnreachable,
            IssuanceFailed,
        };
    }

    /// <summary>
    /// Something has been done that is not worth trying again right away.
    ///
    /// Carries a moment before which a retry is a wasted request, because the asker already
    /// knows one: an order that has failed keeps failing until the earliest date it failed for
    /// changes (ACME Integration Guide). Nothing here is permanent, so these retry automatically,
    /// just not on every tick.
    /// </summary>
    public sealed class PoolCertificateException(
        string kind,
        string message,
        Exception? inner = null,
        DateTime? retryAfter = null)
        : Exception(message, inner)
    {
        /// <summary>One of the codes above.</summary>
        public string Kind { get; } = kind;

        /// <summary>
        /// The earliest moment a retry would be answered rather than refused, when the cause is
        /// one we were told about, which is the authority's word - for instance its rejection-limit reset (RFC 8555 6.6). Null when it
        /// is not, and the retry then waits a while on its own.
        /// </summary>
        public DateTime? RetryAfter { get; } = retryAfter;
    }

    /// <summary>
    /// How long to wait between attempts to issue.
    ///
    /// A failed issuance is charged against a limit, and charging it again is what a limit stays
    /// set by (ACME Integration Guide), so retrying on every tick turns one problem into many. A failure waits longer than the one before, up to
    /// a cap. Never stopping is deliberate: failures do not make a certificate that will be
    /// wanted in a month any more wanted now, and not issuing is still a worse answer, because
    /// it is one that stays.
    /// </summary>
    public sealed record PoolCertificatePolicy(TimeSpan RenewBefore, TimeSpan FirstRetry, TimeSpan MaxRetry)
    {
        /// <summary>The policy in use.</summary>
        public static readonly PoolCertificatePolicy Default = new(
            RenewBefore: TimeSpan.FromDays(30),
            FirstRetry: TimeSpan.FromMinutes(5),
            MaxRetry: TimeSpan.FromHours(6));

        /// <summary>How long to wait after a given number of failures in a row, the first failure being one.</summary>
        public TimeSpan RetryAfter(int failures)
        {
            // Doubling stops at the cap rather than going on to overflow.
            var wait = this.FirstRetry;
            // With the default policy, failures 1..8 wait 5, 10, 20, 40, 80, 160, 320 and 360
            // minutes. A count of zero or less gets FirstRetry. Once the wait reaches the cap the
            // loop stops, so a large count cannot overflow TimeSpan.
            for (var i = 1; i < failures && wait < this.MaxRetry; i++)
            {
                wait += wait;
            }

            // The last doubling can overshoot the cap (320 to 640 minutes), so the result is
            // clamped.
            return wait < this.MaxRetry ? wait : this.MaxRetry;
        }
    }
}
