namespace VelbeTec.Platform.Application.Provisioning
{
    using Microsoft.Extensions.Logging;
    using VelbeTec.Platform.Domain.Provisioning;

    /// <summary>
    /// Whether a pool's machines present the pool zone's certificate.
    ///
    /// Every hosting mode does except a process per room. A pool whose mode was never learnt is
    /// counted rather than left out.
    /// </summary>
    public static class PoolTlsPath
    {
        /// <summary>
        /// A null hosting, or one with no mode, counts. Only the exact, case-sensitive
        /// "process-per-room" opts out.
        /// </summary>
        public static bool AppliesTo(GameServerHosting? hosting) =>
            hosting is not { HostingMode: "process-per-room" };
    }

    /// <summary>
    /// Fetches, renews, and holds the pool zones' one DNS-01 wildcard certificate on the control
    /// plane.
    ///
    /// One certificate serves the whole cluster - the wildcard covers every pool's zone - so it
    /// lives apart from any one pool.
    /// </summary>
    public sealed partial class PoolCertificateService
    {
        readonly IMachinePoolStore _pools;
        readonly IPoolCertificateStore _certificates;
        readonly IPoolCertificateIssuer _issuer;
        readonly IGameServerHostingLookup? _hosting;
        readonly IssuedPoolCertificate? _supplied;
        readonly PoolCertificatePolicy _policy;
        readonly Microsoft.Extensions.Logging.ILogger _logger;
        readonly string _domain;

        /// <param name="pools">The pools, for the one question: is there any pool worth a certificate.</param>
        /// <param name="certificates">Where the issued certificate is kept.</param>
        /// <param name="issuer">The ACME client.</param>
        /// <param name="zone">The pool zone, the one served.</param>
        /// <param name="hosting">Where pools are told to reach, asked rather than guessed; null leaves every pool counted.</param>
        /// <param name="policy">The renewal and retry policy.</param>
        public PoolCertificateService(
            IMachinePoolStore pools,
            IPoolCertificateStore certificates,
            IPoolCertificateIssuer issuer,
            string zone,
            IGameServerHostingLookup? hosting = null,
            PoolCertificatePolicy? policy = null,
            Microsoft.Extensions.Logging.ILogger<PoolCertificateService>? logger = null,
            IssuedPoolCertificate? supplied = null)
        {
            this._pools = pools;
            this._certificates = certificates;
            this._issuer = issuer;
            this._hosting = hosting;
            this._supplied = supplied;
            this._policy = policy ?? PoolCertificatePolicy.Default;
            this._logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<PoolCertificateService>.Instance;
            // Normalized once, so stale detection, saving and reading all use the same key that
            // MachineTlsMaterialService looks up.
            this._domain = MachinePublicName.NormalizeZone(zone);
        }

        /// <summary>
        /// Issues or renews as needed. Returns the number of certificates issued.
        /// </summary>
        public async Task<int> SweepAsync(DateTime now, CancellationToken ct)
        {
            // A stored certificate that is not ours was issued under a zone that is no longer
            // configured, and nothing advertises it any more. Checked before anything else, so a
            // failure to issue cannot keep it alive.
            foreach (var stale in await this._certificates.ListDomainsAsync(ct))
            {
                // Every stored domain other than the configured one is deleted on every sweep. A
                // key differing only in case from the configured domain is deleted too.
                if (!string.Equals(stale, this._domain, StringComparison.Ordinal))
                {
                    await this._certificates.DeleteAsync(stale, ct);
                    this._logger.LogInformation(
                        "certificate row deleted, the zone holds one certificate: deleted={Stale} zone={Domain}",
                        stale,
                        this._domain);
                }
            }

            var current = await this._certificates.GetAsync(this._domain, ct);

            // Given rather than issued. Kept only while it serves, and replaced by whatever was
            // given afterwards, so the aggregator that issues one can hand over the next.
            if (this._supplied != null && this._supplied.NotAfter > now
                && (current == null
                    || !current.ServesAt(now)
                    || current.NotAfter! < this._supplied.NotAfter))
            {
                // Reached only when the current record does not serve or ends sooner. An equal
                // NotAfter leaves it untouched, so the same configured certificate is not re-saved
                // on every sweep. It is recorded as issued now.
                await this._certificates.SaveIssuedAsync(this._domain, this._supplied, now, ct);
                this._logger.LogInformation(
                    "zone certificate taken from configuration: name=*.{Domain} not_after={NotAfter:o}",
                    this._domain,
                    this._supplied.NotAfter);
                // Read back rather than built locally, so the checks below see the record exactly
                // as the store keeps it, including any failure fields.
                current = await this._certificates.GetAsync(this._domain, ct);
            }

            // Renewal begins RenewBefore ahead of NotAfter. With 30 days, a certificate ending in
            // 20 days fails this check and goes on to issue, even if it was supplied.
            if (current != null && current.ServesAt(now + this._policy.RenewBefore))
            {
                return 0;
            }

            // A failed order keeps failing until the earliest date it failed for changes; retrying
            // on every sweep spends what that limit is set by.
            if (current?.NextAttemptAt is { } next && next > now)
            {
                // A missing record, or one with no NextAttemptAt, passes straight through to
                // issuing.
                return 0;
            }

            // Issued only when a pool wants one. A control plane with none - and a fresh one starts
            // like this, because pools are created by hand - would otherwise order a wildcard at
            // the authority on its first tick, and keep doing so until the certificate came due.
            if (!await this.AnyPoolNeedsCertificateAsync(ct))
            {
                return 0;
            }

            // Counts one only when IssueAsync reports success. Recording the failure and the next
            // attempt is left to IssueAsync.
            return await this.IssueAsync(current, now, ct) ? 1 : 0;
        }

        // One order for the zone wildcard. Success is saved; a failure is recorded with the next
        // attempt, which backs off per the policy, or waits for the authority's own moment when it
        // names a later one.
        async Task<bool> IssueAsync(PoolCertificateRecord? current, DateTime now, CancellationToken ct)
        {
            try
            {
                var issued = await this._issuer.IssueAsync(
                    MachinePublicName.Wildcard(this._domain), MachinePublicName.AcmeChallenge(this._domain), ct);
                await this._certificates.SaveIssuedAsync(this._domain, issued, now, ct);
                this._logger.LogInformation(
                    "zone certificate issued: name=*.{Domain} not_after={NotAfter:o}",
                    this._domain,
                    issued.NotAfter);
                return true;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                var failed = ex as PoolCertificateException;
                var kind = failed?.Kind ?? PoolCertificateErrors.IssuanceFailed;
                var failures = (current?.Failures ?? 0) + 1;
                var next = now + this._policy.RetryAfter(failures);
                if (failed?.RetryAfter is { } told && told > next)
                {
                    next = told;
                }

                await this._certificates.RecordFailureAsync(this._domain, kind, now, next, ct);
                this._logger.LogWarning(
                    ex,
                    "zone certificate not issued: name=*.{Domain} error={Kind} failures={Failures} next_attempt={Next:o}",
                    this._domain,
                    kind,
                    failures,
                    next);
                return false;
            }
        }

        // A pool wants a certificate when it is meant to hold machines and is not being
        // destroyed. One that holds none has nothing to serve the name to. A pool whose hosting
        // is not known is counted, so that no pool presents a hostname nothing issued.
        async Task<bool> AnyPoolNeedsCertificateAsync(CancellationToken ct)
        {
            foreach (var pool in await this._pools.ListAllAsync(ct))
            {
                // Checked between pools because each one may wait on a hosting lookup.
                ct.ThrowIfCancellationRequested();
                if (await this.NeedsCertificateAsync(pool, ct))
                {
                    return true;
                }
            }

            return false;
        }

        async Task<bool> NeedsCertificateAsync(MachinePool pool, CancellationToken ct)
        {
            // Both checks are exact: a phase in other casing, or any positive size, keeps the pool
            // counted.
            if (pool.Phase == "destroying" || pool.DesiredSize <= 0)
            {
                return false;
            }

            // With no lookup or no executor slug the pool counts, so missing data leads to issuing
            // rather than skipping.
            if (this._hosting == null || string.IsNullOrWhiteSpace(pool.ExecutorSlug))
            {
                return true;
            }

            return PoolTlsPath.AppliesTo(
                await this._hosting.ResolveAsync(pool.ProjectId, pool.Env, pool.ExecutorSlug!, ct));
        }
    }
}
