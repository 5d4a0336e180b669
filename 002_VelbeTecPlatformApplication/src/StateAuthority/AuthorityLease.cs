using Microsoft.Extensions.Logging;

namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>
/// One claimant in the domain's ownership coordinator: a monotonic generation leader
/// election over a short-lived ownership record. The ownership store issues a new
/// generation before the new holder starts; the lease may then renew that exact identity
/// for at most <see cref="StateAuthorityTiming.OwnerValidity"/> before the local owner
/// becomes inert.
///
/// A lease never changes domains or reactivates after loss or expiry. Losing ownership
/// cancels <see cref="RetiredToken"/>, which stops the authority tasks derived from this
/// instance's accepted state.
/// </summary>
public sealed class AuthorityLease
{
    // The missed-renewal cadence: while renewals fail, the loop retries this many
    // times per configured interval instead of waiting a full interval. Only the
    // inter-retry sleep shortens — the owner's validity is unchanged.
    private const int MissedRenewalRetriesPerInterval = 5;

    private readonly IAuthorityOwnershipStore _store;
    private readonly StateAuthorityTiming _timing;
    private readonly TimeProvider _clock;
    private readonly ILogger _log;
    private readonly object _gate = new();
    /// <summary>
    /// Cancelled at most once and never reset, so a retired lease stays retired.
    /// </summary>
    private readonly CancellationTokenSource _retired = new();

    /// <summary>
    /// _held and _grant are set together on acquire. _grant is nulled on retirement while _held
    /// keeps the last record for release and logging.
    /// </summary>
    private OwnershipTuple? _held;
    private AuthorityGrant? _grant;
    private long _validUntil;   // stopwatch ticks
    private long _renewDue;     // stopwatch ticks
    private bool _isRetired;

    /// <summary>
    /// The last renewal attempt failed for a reason other than losing ownership —
    /// coordinator unreachable, timed out or faulted. While renewals keep failing,
    /// the loop retries at a fraction of the renewal interval.
    /// </summary>
    private volatile bool _renewFailed;

    public AuthorityLease(IAuthorityOwnershipStore store, StateAuthorityTiming timing,
        string domain,
        TimeProvider? clock = null, string? ownerId = null, ILogger? log = null)
    {
        // Domain keys every store call, so an empty one is refused up front.
        if (string.IsNullOrWhiteSpace(domain))
        {
            throw new ArgumentException("An authority domain is required.", nameof(domain));
        }
        this._store = store;
        this._timing = timing;
        this._clock = clock ?? TimeProvider.System;
        this._log = log ?? Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
        this.Domain = domain;
        // Without an explicit id each instance gets a random one, so two processes never share an
        // owner identity.
        this.OwnerId = ownerId ?? $"own_{Guid.NewGuid():N}";
    }

    /// <summary>The mutation domain this lease serializes ownership for — the
    /// deployment's state authority. Carried on every coordinator operation.</summary>
    public string Domain { get; }

    /// <summary>The unique identity of this claimant.</summary>
    public string OwnerId { get; }

    /// <summary>
    /// Cancelled when ownership is definitely gone on this instance — through loss,
    /// expiry, release or retirement.
    /// </summary>
    public CancellationToken RetiredToken => this._retired.Token;

    /// <summary>The current local claim state. Loss or local-validity expiration is
    /// <see cref="AuthorityLeaseState.Retired"/>.</summary>
    public AuthorityLeaseState State
    {
        get
        {
            lock (this._gate)
            {
                // Expiry is applied lazily on each read. Reading State can retire the lease and
                // cancel RetiredToken.
                this.ExpireIfDueLocked();
                if (this._isRetired)
                {
                    return AuthorityLeaseState.Retired;
                }
                return this._grant is null ? AuthorityLeaseState.Contender : AuthorityLeaseState.Owner;
            }
        }
    }

    /// <summary>The held grant — non-null only while <see cref="AuthorityLeaseState.Owner"/>.</summary>
    public AuthorityGrant? Current
    {
        get
        {
            lock (this._gate)
            {
                this.ExpireIfDueLocked();
                return this._isRetired ? null : this._grant;
            }
        }
    }

    /// <summary>True while <paramref name="grant"/> is still this single activation.</summary>
    public bool IsCurrent(AuthorityGrant grant)
    {
        AuthorityGrant? current = this.Current;
        // Null after retirement or expiry, so any grant then reports not current.
        return current is not null && current == grant;
    }

    /// <summary>The local validity remaining on the held grant; <c>null</c> without one.</summary>
    public TimeSpan? RemainingValidity
    {
        get
        {
            lock (this._gate)
            {
                this.ExpireIfDueLocked();
                if (this._isRetired || this._grant is null)
                {
                    return null;
                }
                // Always positive here: ExpireIfDueLocked has already retired the lease once now
                // reaches _validUntil.
                return this._clock.GetElapsedTime(this._clock.GetTimestamp(), this._validUntil);
            }
        }
    }

    /// <summary>
    /// Acquire — or, if already owned, return the held grant. Observed live ownership is a
    /// takeover candidate: takeover keeps its safety wait, then claims a fresh generation.
    /// A released record is claimed without that wait.
    /// </summary>
    public async Task<AuthorityGrant> AcquireAsync(CancellationToken ct)
    {
        while (true)
        {
            ct.ThrowIfCancellationRequested();
            lock (this._gate)
            {
                // Retirement is final; a new claim needs a new instance and so a new OwnerId.
                if (this._isRetired)
                {
                    throw new InvalidOperationException("A retired authority lease never reacquires; a new epoch needs a new lease instance.");
                }
                // Already owning returns the same grant without touching the store.
                if (this._grant is not null)
                {
                    return this._grant;
                }
            }

            OwnershipTuple? observed;
            try
            {
                observed = await this.CallStoreAsync(c => this._store.ObserveAsync(this.Domain, c), ct);
            }
            catch (Exception) when (!ct.IsCancellationRequested)
            {
                // Coordinator unreachable: retry after an interval. Only the caller's
                // own cancellation ends the loop.
                await this.DelayAsync(this._timing.RenewInterval, ct);
                continue;
            }
            // A missing or released record is claimed at once. A live one, even one naming this
            // owner, goes through the takeover wait.
            if (observed is { Released: false })
            {
                observed = await this.AwaitTakeoverAsync(observed, ct);
            }

            // Validity counts from before the compare-and-swap was sent. With a 10 s OwnerValidity
            // and a 3 s round trip, 7 s of local validity remain.
            long sentAt = this._clock.GetTimestamp();
            OwnershipTuple? claimed;
            try
            {
                claimed = await this.CallStoreAsync(c => this._store.TryAcquireAsync(this.Domain, observed, this.OwnerId, c), ct);
            }
            catch (Exception) when (!ct.IsCancellationRequested)
            {
                // A dropped connection during the compare-and-swap leaves it unknown
                // whether the claim committed; the outer loop observes again.
                continue;
            }
            if (claimed != null)
            {
                long validUntil = sentAt + this.Ticks(this._timing.OwnerValidity);
                lock (this._gate)
                {
                    if (this._isRetired)
                    {
                        throw new InvalidOperationException("The authority lease was retired while acquiring.");
                    }
                    // The claim came back after its whole validity had passed, so it is discarded.
                    // The next pass sees the record as live ownership and waits out a takeover
                    // like any other.
                    if (this._clock.GetTimestamp() >= validUntil)
                    {
                        continue;
                    }
                    this._held = claimed;
                    this._validUntil = validUntil;
                    // The first renewal is due one interval after the claim is installed, not
                    // after it was sent.
                    this._renewDue = this._clock.GetTimestamp() + this.Ticks(this._timing.RenewInterval);
                    // The epoch is generation and owner joined by a dot: generation 7 with owner
                    // own_ab gives "7.own_ab".
                    this._grant = new AuthorityGrant(this.Domain, this.OwnerId, claimed.Generation, this.EpochOf(claimed.Generation));
                    return this._grant;
                }
            }
        }
    }

    /// <summary>
    /// A compare-and-swap renewal. Returns <c>false</c> when ownership is definitely gone;
    /// in that case the lease is retired, its token cancelled and <see cref="Current"/> is
    /// nulled, so no task keeps chasing a dead epoch.
    ///
    /// Failures to reach the store are absorbed: a faulting renewal is not evidence the
    /// record moved, and the unexpired grant remains valid. An explicit disagreement in the
    /// ownership record retires the lease at once.
    /// </summary>
    public async Task<bool> RenewAsync(CancellationToken ct)
    {
        OwnershipTuple held;
        lock (this._gate)
        {
            // Validity that ran out while renewals were failing is a real loss of ownership.
            if (this.ExpiredNowLocked())
            {
                // ExpiredNowLocked is true only on the transition, so a given expiry is counted
                // and logged once.
                StateAuthorityMetrics.RecordMissed(this.Domain, "lost");
                if (this._held is not null)
                {
                    this.LogLost(this._held, this._clock.GetTimestamp(), "its validity ran out before a renewal was sent");
                }
            }
            // Also false for a lease that never acquired.
            if (this._isRetired || this._held is null)
            {
                return false;
            }
            held = this._held;
        }

        long sentAt = this._clock.GetTimestamp();
        OwnershipTuple? renewed;
        try
        {
            // The budget is at least the coordinator timeout and can stretch to the remaining
            // validity.
            renewed = await this.CallStoreAsync(c => this._store.TryRenewAsync(this.Domain, held, c), ct, this.RenewalBudget());
            if (renewed is null)
            {
                // Outcome unknown: the compare-and-swap may have committed with its
                // response lost. Observe before trusting a negative answer — adopting
                // the owner's own advanced record keeps ownership, while a foreign or
                // released record is genuine loss.
                renewed = await this.AdoptUncertainRenewalAsync(held, sentAt, ct);
            }
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            // A timeout from the bounded token also lands here, since the caller's token is not
            // cancelled. It counts as an error, not as loss.
            StateAuthorityMetrics.RecordMissed(this.Domain, "error");
            this._renewFailed = true;
            this._log.LogWarning(ex, "state authority {Domain}: renewal of generation {Generation} failed after {ElapsedMs} ms; ownership stays valid for {RemainingMs} ms",
                this.Domain, held.Generation, Milliseconds(this._clock.GetElapsedTime(sentAt)), Milliseconds(this.RemainingValidity));
            // Current re-checks expiry, so this turns false if validity lapsed during the failed
            // call.
            return this.Current is not null; // keep ownership; we are not certain the record moved
        }

        lock (this._gate)
        {
            // If the local validity window closed between send and response, expire first
            // so the retirement token and any owner work fall silent — even when the record
            // still shows our identity.
            bool expired = this.ExpiredNowLocked();
            if (expired)
            {
                StateAuthorityMetrics.RecordMissed(this.Domain, "lost");
            }
            // Retirement may also come from ReleaseAsync or Retire running concurrently. That case
            // returns false without a loss log unless this check expired it.
            if (this._isRetired)
            {
                if (expired)
                {
                    this.LogLost(held, sentAt, "its validity ran out before the renewal completed");
                }
                return false;
            }

            // Null here follows a negative answer that AdoptUncertainRenewalAsync could not match
            // to this owner's own advanced record.
            if (renewed is null)
            {
                // The record named someone else: ownership is definitely gone. Retire
                // immediately so the retirement token cancels and renewal stops.
                this.RetireLocked();
                StateAuthorityMetrics.RecordMissed(this.Domain, "lost");
                this.LogLost(held, sentAt, "the ownership record no longer names it");
                return false;
            }

            this._renewFailed = false;
            long now = this._clock.GetTimestamp();
            // Records how far from its due time this renewal landed.
            StateAuthorityMetrics.RecordRenewal(this.Domain, this._clock.GetElapsedTime(this._renewDue, now));
            this._renewDue = now + this.Ticks(this._timing.RenewInterval);
            this._held = renewed;
            // Our own send time bounds the grant; we never trust a remote clock or
            // extend validity by merely waking up.
            this._validUntil = Math.Max(this._validUntil, sentAt + this.Ticks(this._timing.OwnerValidity));
            return true;
        }
    }

    private void LogLost(OwnershipTuple held, long sentAt, string why)
    {
        this._log.LogWarning("state authority {Domain}: generation {Generation} lost ownership on renewal after {ElapsedMs} ms: {Why}",
            this.Domain, held.Generation, Milliseconds(this._clock.GetElapsedTime(sentAt)), why);
    }

    // Sub-millisecond precision is noise in an incident line; whole milliseconds read as intended.
    private static long Milliseconds(TimeSpan? span) => (long)Math.Round((span ?? TimeSpan.Zero).TotalMilliseconds);

    /// <summary>The renewal loop. Cancellation, lost ownership (<see cref="RenewAsync"/>
    /// returns <c>false</c>, which also retires the token) and expiry of the local validity
    /// window all end it — a prolonged run of failed renewals exhausts the window and
    /// <see cref="Current"/> goes null. A failed renewal never extends validity.</summary>
    /// <remarks>
    /// After a failed renewal the loop retries at a fraction of the renewal interval:
    /// <see cref="CallStoreAsync{T}"/> caps each attempt at <see cref="RenewalBudget"/>,
    /// so a hung round trip surfaces as a timeout — not an infinite await — and this loop
    /// keeps probing until reachability recovers or the validity window closes.
    /// </remarks>
    public async Task RunRenewalLoopAsync(CancellationToken ct)
    {
        // Ends at once unless the lease already owns, so start it after AcquireAsync.
        while (!ct.IsCancellationRequested && this.State == AuthorityLeaseState.Owner)
        {
            try
            {
                // After a failed renewal this waits a fifth of the interval: a 5 s interval gives
                // 1 s retries.
                await this.DelayAsync(this.NextRenewalWait(), ct);
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the loop quietly instead of throwing.
                break;
            }
            if (!await this.RenewAsync(ct))
            {
                return; // ownership definitively lost
            }
        }
    }

    /// <summary>The next wait: the full interval while healthy, a fast retry while the
    /// coordinator is unreachable — see <see cref="RunRenewalLoopAsync"/>.</summary>
    private TimeSpan NextRenewalWait()
        => this._renewFailed
            ? TimeSpan.FromTicks(this._timing.RenewInterval.Ticks / MissedRenewalRetriesPerInterval)
            : this._timing.RenewInterval;

    /// <summary>
    /// Renewal is latency-critical — a lost round trip burns validity — so it gets the
    /// configured coordinator timeout, extended up to the remaining local validity.
    /// The owner goes inert when its <i>own</i> window reaches zero whether or not the
    /// round trip has returned. Other coordinator calls get the coordinator timeout
    /// through <see cref="CallStoreAsync{T}"/>'s default.
    /// </summary>
    private TimeSpan RenewalBudget()
    {
        TimeSpan remaining = this.RemainingValidity ?? TimeSpan.Zero;
        // With 8 s remaining and a 2 s coordinator timeout the budget is 8 s. With 1 s remaining
        // it is 2 s, so the call can outlast validity; expiry is then applied after the response.
        return remaining > this._timing.CoordinatorTimeout ? remaining : this._timing.CoordinatorTimeout;
    }

    /// <summary>
    /// Step down if ownership is still held: retire locally, then compare-and-swap the
    /// record to released (or handed over) so takeover needs no expiry wait. If the
    /// coordinator is unreachable the release is skipped; the record expires on its own.
    /// </summary>
    public async Task<bool> ReleaseAsync(CancellationToken ct, AuthorityHandover? handover = null)
    {
        OwnershipTuple? held;
        lock (this._gate)
        {
            held = this._held;
            // Retiring first cancels RetiredToken before any store call, so owner work stops even
            // if the release never lands.
            this.RetireLocked(); // the grant is released whether or not the coordinator push lands
        }
        if (held is null)
        {
            // A lease that never held a record is still retired by this call.
            return false;
        }
        try
        {
            if (await this.CallStoreAsync(c => this.ReleaseOnceAsync(held, handover, c), ct))
            {
                return true;
            }

            // The compare-and-swap lost a race — most likely our own renewal advanced
            // the record since it was held here. Observe once more and release the
            // record as it now reads, guarded by its generation and owner.
            OwnershipTuple? observed = await this.CallStoreAsync(c => this._store.ObserveAsync(this.Domain, c), ct);
            // Only this owner's same generation is released. A foreign or newer generation is left
            // alone.
            if (observed is { Released: false } && observed.Owner == this.OwnerId && observed.Generation == held.Generation)
            {
                return await this.CallStoreAsync(c => this.ReleaseOnceAsync(observed, handover, c), ct);
            }
        }
        catch (Exception) when (!ct.IsCancellationRequested)
        {
            // Unreachable: the record expires on its own and takeover takes it from there.
        }
        return false;
    }

    /// <summary>One release or hand-over attempt against the ownership store.</summary>
    private Task<bool> ReleaseOnceAsync(OwnershipTuple held, AuthorityHandover? handover, CancellationToken ct)
    {
        return handover is null
            ? this._store.TryReleaseAsync(this.Domain, held, ct)
            : this._store.TryHandOverAsync(this.Domain, held, handover, ct);
    }

    /// <summary>Retire the served grant without touching the coordinator record.</summary>
    public void Retire()
    {
        lock (this._gate)
        {
            // The record is left as is, so another claimant must wait out the takeover window or
            // the record's expiry.
            this.RetireLocked();
        }
    }

    /// <summary>
    /// Resolves an uncertain renewal outcome. A committed renewal advances the sequence
    /// and keeps our owner and generation — renew that record once more so the local grant
    /// keeps its window. Anything else reports loss.
    /// </summary>
    private async Task<OwnershipTuple?> AdoptUncertainRenewalAsync(OwnershipTuple held, long sentAt, CancellationToken ct)
    {
        OwnershipTuple? observed = await this.CallStoreAsync(c => this._store.ObserveAsync(this.Domain, c), ct);
        // Adopted only when the record is live, still names this owner and generation, and its
        // renewal sequence moved past ours, i.e. our renewal committed.
        if (observed is not { Released: false }
            || observed.Owner != held.Owner
            || observed.Generation != held.Generation
            || observed.RenewalSequence <= held.RenewalSequence)
        {
            return null;
        }
        lock (this._gate)
        {
            // Validity may have lapsed during the observe. Adopting then would revive an expired
            // grant.
            if (this._isRetired || this._clock.GetTimestamp() >= this._validUntil)
            {
                return null;
            }
        }
        // The response to that renewal was lost, so its compare-and-swap has
        // committed and the record moved on. Advance once more now, or the very
        // next renewal would find a sequence that is already stale.
        return await this.CallStoreAsync(c => this._store.TryRenewAsync(this.Domain, observed, c),
            ct, this.RenewalBudget());
    }

    /// <summary>
    /// Runs one coordinator call under a bounded timeout. The default is the configured
    /// coordinator timeout; renewal passes <see cref="RenewalBudget"/> instead.
    /// </summary>
    private async Task<T> CallStoreAsync<T>(Func<CancellationToken, Task<T>> call, CancellationToken ct, TimeSpan? budget = null)
    {
        // The timeout runs on the injected clock, so a test clock drives it too.
        using var bounded = new CancellationTokenSource(budget ?? this._timing.CoordinatorTimeout, this._clock);
        // Either the caller's cancellation or the budget ends the call. Only the former ends the
        // retry loops.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, bounded.Token);
        return await call(linked.Token);
    }

    private async Task<OwnershipTuple?> AwaitTakeoverAsync(OwnershipTuple observed, CancellationToken ct)
    {
        // The safety window starts when the live record is first seen.
        long deadline = this._clock.GetTimestamp() + this.Ticks(this._timing.TakeoverWait);
        while (true)
        {
            long now = this._clock.GetTimestamp();
            if (now >= deadline)
            {
                return observed;
            }
            TimeSpan wait = this._clock.GetElapsedTime(now, deadline);
            // Polls at most once per renewal interval, and no later than the deadline.
            await this.DelayAsync(wait < this._timing.RenewInterval ? wait : this._timing.RenewInterval, ct);
            OwnershipTuple? current;
            try
            {
                current = await this.CallStoreAsync(c => this._store.ObserveAsync(this.Domain, c), ct);
            }
            catch (Exception) when (!ct.IsCancellationRequested)
            {
                // Keep watching until the safety window closes or the store returns.
                continue;
            }
            // A vanished or released record is claimed without waiting out the rest of the window.
            if (current is null || current.Released)
            {
                return current;
            }
            // Any change, such as an advanced renewal sequence, shows a live owner and restarts
            // the full wait. An owner that keeps renewing is never taken over.
            if (current != observed)
            {
                observed = current;
                deadline = this._clock.GetTimestamp() + this.Ticks(this._timing.TakeoverWait); // a stale owner renewed: wait again
            }
        }
    }

    private Task DelayAsync(TimeSpan span, CancellationToken ct) => Task.Delay(span, this._clock, ct);

    private bool ExpiredNowLocked()
    {
        // True only when this call did the retiring, not when the lease was already retired.
        bool wasRetired = this._isRetired;
        this.ExpireIfDueLocked();
        return !wasRetired && this._isRetired;
    }

    /// <summary>A grant whose validity ran out falls silent on its own.</summary>
    private void ExpireIfDueLocked()
    {
        // Only a held grant expires; a lease that never acquired stays a Contender.
        if (!this._isRetired && this._grant is not null && this._clock.GetTimestamp() >= this._validUntil)
        {
            this.RetireLocked();
        }
    }

    private void RetireLocked()
    {
        if (this._isRetired)
        {
            return;
        }
        this._isRetired = true;
        this._grant = null; // Current falls silent on the very grant this process held
        // Cancel runs RetiredToken callbacks synchronously while _gate is still held.
        this._retired.Cancel();
    }

    /// <summary>
    /// Converts to timestamp units: 10 s at frequency 10,000,000 is 100,000,000.
    /// </summary>
    private long Ticks(TimeSpan span) => (long)(span.TotalSeconds * this._clock.TimestampFrequency);

    /// <summary>The epoch this owner identity issues within <paramref name="generation"/>.</summary>
    private string EpochOf(long generation) => EpochOf(generation, this.OwnerId);

    /// <summary>The epoch an owner identity issues within a generation.</summary>
    public static string EpochOf(long generation, string owner) => $"{generation}.{owner}";
}
