using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>
/// The single write funnel in front of the state authority. Every REST
/// create/update/delete — and every service write — submits through here.
///
/// Writes flow through this funnel; its serving state also guards the read,
/// maintenance and flush paths.
/// </summary>
public sealed class AuthorityIntake
{
    /// <summary>
    /// The principal under which the platform's own programmatic writes submit to
    /// the authority: service-launch writes and the maintenance operations. It is
    /// a named programmatic principal — not a bypass.
    ///
    /// The intake holds one durable retry session per scope for this principal and
    /// rotates it at half its validity, on an epoch change, or when a write is
    /// rejected as stale.
    /// </summary>
    public const string DurablePrincipal = "platform:durable-intake";

    /// <summary>
    /// Drives the half-life of each held durable context; a test clock can stand in for the system
    /// one.
    /// </summary>
    private readonly TimeProvider _clock;

    /// <summary>The one live retry session per scope, process-wide. See class doc.</summary>
    private readonly ConcurrentDictionary<AuthorityScope, (AuthorityContext Context, long ValidUntil)> _durable = new();

    private IStateAuthority _authority;

    public AuthorityIntake(IStateAuthority authority, TimeProvider? clock = null)
    {
        _authority = authority;
        _clock = clock ?? TimeProvider.System;
    }

    /// <summary>
    /// While this is <c>true</c> every document write passes through the state
    /// authority before it is durable.
    /// </summary>
    public bool Enabled => _authority.Enabled;

    /// <summary>
    /// The engine that serves reads and maintenance in this process.
    /// <c>null</c> while the authority is disabled: reads come from the store then, because
    /// nothing is accepted in memory and the store is the record. When it is enabled and no
    /// engine is serving, a read must not quietly turn into a stale storage read, so it
    /// fails as unavailable instead.
    /// </summary>
    public StateAuthorityEngine? ReadingEngine()
    {
        // While disabled the caller gets null and reads the store, which is then the record.
        if (!Enabled)
        {
            return null;
        }
        // Current is read once, so the null check and the returned engine are the same instance
        // even if serving changes meanwhile.
        StateAuthorityEngine? e = this._authority.Current;
        if (e is null)
        {
            throw new DomainException(503, "authority_unavailable", "State authority unavailable",
                "The state authority is enabled on this deployment and is not serving on this instance, so the accepted state cannot be read here. Retry; the read is not answered from storage, which may lag the accepted state.")
            {
                RetryAfterSeconds = 1,
            };
        }
        return e;
    }

    /// <summary>
    /// Bring an environment to a recovered, persisted state and hold the process-wide
    /// gate it will be served under. <c>None</c> while the authority is disabled. When it
    /// is enabled and no engine is serving, the operation is refused rather than letting
    /// the environment change underneath recovery.
    /// </summary>
    public async Task<EnvMaintenance> MaintainAsync(string projectId, string env, string operation, CancellationToken ct)
    {
        if (!Enabled)
        {
            return EnvMaintenance.None;
        }
        // Throws a 503 when enabled with no serving engine, so maintenance never starts against an
        // environment no engine holds.
        StateAuthorityEngine e = Serving(env, operation);
        return await e.BeginMaintenanceAsync(projectId, env, operation, ct);
    }

    /// <summary>
    /// <see cref="MaintainAsync"/> over a whole set of environments as one operation:
    /// an operation that maps one logical write into several environments must hold
    /// every one of them at once, not hand them over one at a time. Taken in a fixed
    /// order, so two such operations contend rather than deadlock. On failure every
    /// environment already taken is released again.
    /// </summary>
    public async Task<IAsyncDisposable> MaintainAllAsync(string projectId, IEnumerable<string> envs, string operation, CancellationToken ct)
    {
        var taken = new List<EnvMaintenance>();
        try
        {
            // Duplicates are dropped so one operation never takes the same environment twice.
            // Ordinal order gives every caller the same sequence: ["b","a","b"] is taken as "a",
            // then "b".
            foreach (string env in envs.Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal))
            {
                // Add runs only after the await succeeds, so an environment whose maintenance
                // threw is not in the list to release.
                taken.Add(await MaintainAsync(projectId, env, operation, ct));
            }
            return new EnvMaintenanceSet(taken);
        }
        catch
        {
            // Releases what was already taken, including on cancellation, before the original
            // exception is rethrown.
            foreach (EnvMaintenance m in taken)
            {
                await m.DisposeAsync();
            }
            throw;
        }
    }

    /// <summary>
    /// Seal an environment's outstanding writes into one durable attempt — <b>before</b> an
    /// operation that is about to read them (the sync orchestrator, a content push). No-op
    /// while the authority is disabled (writes are synchronous to storage then). When
    /// enabled and no engine is serving, refused rather than read past unsealed writes.
    /// </summary>
    public async Task FlushAsync(string projectId, string env, string operation, CancellationToken ct)
    {
        if (!Enabled)
        {
            return;
        }
        StateAuthorityEngine e = Serving(env, operation);
        await e.FlushAsync(projectId, env, operation, ct);
    }

    /// <summary>
    /// No-op without a serving engine; nothing in memory needs invalidating then.
    /// </summary>
    public void EnvChanged(string projectId, string env) => _authority.Current?.EnvChanged(projectId, env);

    public void ProjectChanged(string projectId) => _authority.Current?.ProjectChanged(projectId);

    /// <summary>
    /// Resolve the serving engine for an operation whose correctness depends on it — one
    /// that is about to read this instance's image — and refuse otherwise. A refusal is
    /// the designed unavailable state, not a transient glitch to paper over with whatever
    /// storage happens to hold now.
    /// </summary>
    private StateAuthorityEngine Serving(string env, string operation)
    {
        StateAuthorityEngine? e = this._authority.Current;
        if (e is null)
        {
            throw new DomainException(503, "authority_unavailable", "State authority unavailable",
                $"{operation} did not start: environment '{env}' must first be brought to a persisted state, and the state authority enabled on this deployment is not serving on this instance. Nothing was changed; retry.")
            {
                RetryAfterSeconds = 1,
            };
        }
        return e;
    }

    /// <summary>
    /// Whether <paramref name="recordId"/> is deleted in this environment only because a
    /// purge was accepted and has not been confirmed on the system of record.
    /// <c>false</c> without a serving engine, because the store is then the record.
    /// </summary>
    public bool IsLiveDeleted(string projectId, string env, string entityId, string recordId)
    {
        // The == true turns the null from a missing engine into false.
        return this._authority.Current?.IsLiveDeleted(projectId, env, entityId, recordId) == true;
    }

    /// <summary>
    /// Record identifiers that belong to the collection this environment is now
    /// committed to: every stored record plus every record created by an accepted
    /// write and not yet confirmed, absent only where a purge has deleted it and not
    /// yet confirmed deleted.
    /// Empty without a serving engine, because the store is then the record.
    /// </summary>
    public IReadOnlyList<string> LiveRecordIds(string projectId, string env, string entityId, Func<string, bool> owner)
    {
        return this._authority.Current?.LiveRecordIds(projectId, env, entityId, owner) ?? Array.Empty<string>();
    }

    /// <summary>Open a context bundle — epoch, principal-bound session and revision
    /// base. <c>null</c> while disabled.</summary>
    public AuthorityContext? OpenContext(AuthorityScope scope)
    {
        if (!Enabled)
        {
            return null;
        }
        // Enabled with no serving engine also yields null here, unlike ReadingEngine, which
        // throws.
        return this._authority.Current?.OpenContext(scope);
    }

    /// <summary>
    /// Submit a mutation. Optimistic-concurrency conflicts are returned as results,
    /// not exceptions, so retry is always an explicit caller decision.
    /// </summary>
    public async Task<AuthorityResult> SubmitAsync(AuthorityScope scope, AuthorityEnvelope envelope, AuthorityMutation mutation, CancellationToken ct)
    {
        StateAuthorityEngine? e = _authority.Current;
        // The engine is captured before the Enabled check, so one engine serves the whole submit.
        if (e is null || !Enabled)
        {
            return Unavailable(envelope.OperationId, envelope.Epoch);
        }

        // An expected revision on the envelope wins over the mutation's own. The with-expression
        // builds a copy, so the caller's mutation is not modified.
        AuthorityMutation typed = mutation with
        {
            ExpectedRevision = envelope.ExpectedRevision ?? mutation.ExpectedRevision,
        };

        return await e.SubmitAsync(
            scope,
            envelope.Epoch,
            envelope.RetrySession,
            envelope.OperationId,
            typed,
            ct,
            true);
    }

    public async Task<AuthorityBulkResult> BulkDeleteAsync(AuthorityBulkDelete request, CancellationToken ct)
    {
        StateAuthorityEngine? e = this._authority.Current;
        if (e is null || !Enabled)
        {
            // Unlike SubmitAsync, bulk and link writes raise unavailability as an exception
            // instead of returning it. The operation id is Guid.Empty and the epoch is empty.
            throw AuthorityWire.ToDomainException(Unavailable(Guid.Empty, epoch: null));
        }
        return await e.BulkDeleteAsync(request, ct);
    }

    public async Task<AuthorityBulkWriteResult> BulkWriteAsync(AuthorityBulkWrite request, CancellationToken ct)
    {
        StateAuthorityEngine? e = this._authority.Current;
        if (e is null || !Enabled)
        {
            throw AuthorityWire.ToDomainException(Unavailable(Guid.Empty, epoch: null));
        }
        return await e.BulkWriteAsync(request, ct);
    }

    public async Task<T> LinkWriteAsync<T>(AuthorityLinkWrite request,
        Func<IReadOnlyList<string>, AuthorityGrant, CancellationToken, Task<T>> write, CancellationToken ct)
    {
        StateAuthorityEngine? e = this._authority.Current;
        if (e is null || !Enabled)
        {
            throw AuthorityWire.ToDomainException(Unavailable(Guid.Empty, epoch: null));
        }
        return await e.LinkWriteAsync(request, write, ct);
    }

    /// <summary>Operation replay / status. The local engine answers; without a
    /// serving engine the result is a typed unavailable one.</summary>
    public AuthorityResult Status(AuthorityScope scope, string epoch, string retrySession, Guid operationId)
    {
        // Only engine presence is checked, not Enabled, so status and replay keep answering while
        // an engine still serves.
        StateAuthorityEngine? e = this._authority.Current;
        return e is null
            ? Unavailable(operationId, epoch)
            : e.GetStatus(scope, epoch, retrySession, operationId);
    }

    /// <summary>
    /// Submit a service-originated mutation through the durable-intake principal,
    /// returning once the authority accepts it. Accepted persistence continues
    /// asynchronously.
    /// </summary>
    public async Task<AuthorityResult> SubmitAcceptedAsync(AuthorityMutation mutation, CancellationToken ct)
    {
        (_, AuthorityResult result) = await AcceptAsync(mutation, ct);
        return result;
    }

    /// <summary>The acceptance pipeline: resolve the engine, open the durable-intake
    /// context, submit, retry a stale or expired basis once with a fresh context,
    /// raise on a rejection. Shared by the fast and durable entry points — both
    /// return on an accepted result and differ only in how long they wait afterwards.</summary>
    private Task<(StateAuthorityEngine Engine, AuthorityResult Result)> AcceptAsync(AuthorityMutation mutation, CancellationToken ct)
        => ServerTiming.MeasureAsync("accept", () => this.AcceptUntimedAsync(mutation, ct));

    private async Task<(StateAuthorityEngine Engine, AuthorityResult Result)> AcceptUntimedAsync(AuthorityMutation mutation, CancellationToken ct)
    {
        // Fails before any durable context is opened or cached.
        StateAuthorityEngine engine = this._authority.Current
            ?? throw AuthorityWire.ToDomainException(Unavailable(Guid.Empty, epoch: null));

        // One durable context per project and environment, all under the fixed principal, whatever
        // caller triggered the write.
        AuthorityScope scope = new(DurablePrincipal, mutation.ProjectId, mutation.Env);
        AuthorityResult result = await this.SubmitOnDurableSessionAsync(engine, scope, mutation, fresh: false, ct);
        // Only these two rejections are retried, and only once. Any other rejection, or a second
        // stale answer, is thrown below.
        if (result.Rejection is AuthorityRejection.StaleRevision or AuthorityRejection.RetainedBasisExpired)
        {
            // A write the authority rejected as stale was based on the held context,
            // and a retained basis expires by time. Retry once on a fresh context
            // before surfacing the rejection; a genuine conflict still fails.
            result = await this.SubmitOnDurableSessionAsync(engine, scope, mutation, fresh: true, ct);
        }
        // This also throws the Unavailable result that SubmitOnDurableSessionAsync returns when no
        // context can be opened.
        if (result.Outcome != AuthorityOutcome.Accepted)
        {
            throw AuthorityWire.ToDomainException(result);
        }
        return (engine, result);
    }

    /// <summary>
    /// Durable service-owned submit — used where a committed externally visible
    /// action must never fire off an unconfirmed accept. The service's own writes
    /// carry the fixed durable-intake principal, not the triggering caller's.
    /// Distinct from <see cref="SubmitAcceptedAsync"/>, which returns on accept.
    /// </summary>
    public async Task<AuthorityResult> SubmitDurableAsync(AuthorityMutation mutation, CancellationToken ct)
    {
        (StateAuthorityEngine engine, AuthorityResult result) = await AcceptAsync(mutation, ct);

        // Reached only with an accepted result, whose revision and state the wait keys on. The
        // wait is bounded by the engine's durable-write timeout.
        bool confirmed = await ServerTiming.MeasureAsync(
            "persist-wait",
            () => engine.WaitPersistedAsync(mutation, result.State, result.Revision!.Value, engine.Limits.DurableWriteTimeout, ct));
        // The accepted write stays accepted. The error names the record so the caller can read it
        // before retrying.
        if (!confirmed)
        {
            throw new DomainException(503, "authority_persistence_unconfirmed", "Persistence not confirmed",
                $"The mutation was accepted at revision {result.RevisionText} of epoch {result.Epoch}, but its " +
                $"persistence was not confirmed within the durable-write window. It is not rolled back; read record " +
                $"'{result.State.RecordId}' before deciding whether to retry, or retry with the same Idempotency-Key.")
            {
                RetryAfterSeconds = 1,
                Extensions = new Dictionary<string, object?> { ["record_id"] = result.State.RecordId },
            };
        }
        return result;
    }

    /// <summary>
    /// Submit one write on this process's durable context for the scope.
    /// <paramref name="fresh"/> opens a new context instead of reusing the held one.
    /// </summary>
    private async Task<AuthorityResult> SubmitOnDurableSessionAsync(StateAuthorityEngine engine, AuthorityScope scope, AuthorityMutation mutation, bool fresh, CancellationToken ct)
    {
        // A fresh request bypasses the cache and overwrites the held entry below.
        AuthorityContext? context = this.DurableContext(engine, scope, fresh);
        if (context is null)
        {
            // Carries the engine's epoch. Its Unavailable outcome makes AcceptUntimedAsync throw.
            return Unavailable(Guid.Empty, engine.Epoch);
        }

        // The retry session is the one the engine handed back on the context.
        return await engine.SubmitAsync(
            scope, context.Epoch, context.RetrySession, Guid.NewGuid(), mutation, ct, false);
    }

    /// <summary>
    /// The process's one open context for a scope — reused while its epoch matches the
    /// engine's and until half its validity has passed, so no attempt arrives past expiry.
    /// </summary>
    private AuthorityContext? DurableContext(StateAuthorityEngine engine, AuthorityScope scope, bool fresh)
    {
        // Now is read before the context opens, so the half-life counts from before the open call
        // and can only err early.
        long now = this._clock.GetTimestamp();
        // A held context is reused only while the engine's epoch is unchanged and its half-life
        // has not passed. An epoch change forces a new one.
        if (!fresh && this._durable.TryGetValue(scope, out (AuthorityContext Context, long ValidUntil) held)
            && held.Context.Epoch == engine.Epoch && now < held.ValidUntil)
        {
            return held.Context;
        }

        AuthorityContext? context = engine.OpenContext(scope);
        if (context is null)
        {
            return null;
        }
        // Half the remaining window, in timestamp units. A 60 s window at frequency 10,000,000
        // sets ValidUntil 300,000,000 ticks (30 s) after now.
        long halfLife = now + (long)(context.RemainingWindow.TotalSeconds / 2.0 * this._clock.TimestampFrequency);
        // Two concurrent first writes can each open a context. The later store wins, and the other
        // context still serves its own submit.
        this._durable[scope] = (context, halfLife);
        return context;
    }

    /// <summary>
    /// A null epoch becomes an empty string.
    /// </summary>
    public static AuthorityResult Unavailable(Guid operationId, string? epoch) => new(
        OperationId: operationId.ToString("D"),
        Epoch: epoch ?? string.Empty,
        Outcome: AuthorityOutcome.Unavailable,
        Revision: null,
        State: null,
        Rejection: AuthorityRejection.Unavailable,
        Message: "No state authority is serving on this instance; reconnect and reopen the authority context.");
}
