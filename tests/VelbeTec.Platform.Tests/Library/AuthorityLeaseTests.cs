/*
 * Tests AuthorityLease, which lets one owner at a time hold a state-authority scope, over a
 * FakeOwnershipStore whose Record can be read and replaced directly. Timing uses short options so
 * takeovers happen within seconds. A lease goes through acquire, optional renewals, then release
 * or retirement; a retired lease cancels RetiredToken and refuses to acquire again, and each new
 * owner raises the generation by one.
 */
using VelbeTec.Platform.Application.StateAuthority;
using VelbeTec.Platform.Tests.Library.Fakes;

namespace VelbeTec.Platform.Tests.Library;

/// <summary>L12: the state-authority ownership lease.</summary>
public class AuthorityLeaseTests
{
    /// <summary>
    /// Owners stay valid 1000 ms and renew every 200 ms, well inside validity, while a contender
    /// waits 1500 ms before taking over a silent owner.
    /// </summary>
    private static readonly StateAuthorityTiming Timing = StateAuthorityTiming.From(new StateAuthorityOptions
    {
        Domain = "scope-1",
        OwnerValidity = TimeSpan.FromMilliseconds(1000),
        TakeoverWait = TimeSpan.FromMilliseconds(1500),
        SafetyMargin = TimeSpan.FromMilliseconds(100),
        ClockRateError = 0.01,
        RenewInterval = TimeSpan.FromMilliseconds(200),
        CoordinatorTimeout = TimeSpan.FromMilliseconds(200),
    });

    [Fact]
    public async Task Two_contenders_race_for_one_scope_and_one_owns_until_it_releases()
    {
        // A 20-second cap turns a wait that never ends into a failure instead of a hung run.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        var store = new FakeOwnershipStore();
        var a = new AuthorityLease(store.Port, Timing, "scope-1", ownerId: "own_a");
        var b = new AuthorityLease(store.Port, Timing, "scope-1", ownerId: "own_b");
        var claims = new[] { a.AcquireAsync(cts.Token), b.AcquireAsync(cts.Token) };

        // Whichever acquire finishes first is the owner; the other stays pending.
        var won = await Task.WhenAny(claims);
        var waiting = claims.Single(c => c != won);
        var grant = await won;
        var (owner, contender) = grant.Owner == "own_a" ? (a, b) : (b, a);
        var renewals = owner.RunRenewalLoopAsync(cts.Token);
        // Waits 1.5 × 1500 = 2250 ms, past the takeover wait, so only the renewals can have kept
        // the contender waiting.
        await Task.Delay(Timing.TakeoverWait * 1.5);

        // A renewing owner is never taken over: the contender still waits.
        Assert.False(waiting.IsCompleted);
        Assert.Equal((AuthorityLeaseState.Owner, 1L, owner.OwnerId), (owner.State, grant.Generation, store.Record.Owner));
        // A sequence above zero shows the renewal loop wrote to the store.
        Assert.True(store.Record.RenewalSequence > 0);

        Assert.True(await owner.ReleaseAsync(cts.Token));
        var next = await waiting;
        // The epoch joins generation and owner id, so the second owner own_b gets "2.own_b".
        Assert.Equal((contender.OwnerId, 2L, "2." + contender.OwnerId), (next.Owner, next.Generation, next.Epoch));
        Assert.Equal((AuthorityLeaseState.Retired, AuthorityLeaseState.Owner), (owner.State, contender.State));
        Assert.True(owner.RetiredToken.IsCancellationRequested);
        // The renewal loop ends once its lease has released and retired.
        await renewals;
        // A retired lease throws InvalidOperationException rather than acquiring again.
        await Assert.ThrowsAsync<InvalidOperationException>(() => owner.AcquireAsync(cts.Token));
    }

    [Fact]
    public async Task A_silent_owner_falls_inert_and_is_taken_over_after_the_wait()
    {
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        var store = new FakeOwnershipStore();
        // Acquires and then never renews, so its hold lapses.
        var silent = new AuthorityLease(store.Port, Timing, "scope-1");
        var first = await silent.AcquireAsync(cts.Token);

        var started = DateTime.UtcNow;
        var second = await new AuthorityLease(store.Port, Timing, "scope-1").AcquireAsync(cts.Token);

        // The takeover waited at least TakeoverWait less 50 ms of timing slack, that is 1450 ms.
        Assert.True(DateTime.UtcNow - started >= Timing.TakeoverWait - TimeSpan.FromMilliseconds(50));
        Assert.Equal(first.Generation + 1, second.Generation);
        // The silent lease sees it lost: no current grant, the old grant is stale and renewing
        // fails.
        Assert.Null(silent.Current);
        Assert.False(silent.IsCurrent(first));
        Assert.False(await silent.RenewAsync(cts.Token));
    }

    [Fact]
    public async Task Renewal_adopts_its_own_committed_record_and_retires_on_a_foreign_one()
    {
        var store = new FakeOwnershipStore();
        var lease = new AuthorityLease(store.Port, Timing, "scope-1", ownerId: "own_a");
        var grant = await lease.AcquireAsync(default);

        // Although the store drops the answer to the next renewal, RenewAsync still returns true
        // and RenewalSequence reads 2, so the lease recovered by recognising a committed record
        // that is its own.
        store.LoseNextRenewalAnswer = true;
        Assert.True(await lease.RenewAsync(default));
        Assert.Equal(2, store.Record.RenewalSequence);
        Assert.True(await lease.RenewAsync(default));
        Assert.True(lease.IsCurrent(grant));

        // The record is replaced with own_b at the next generation, as if another owner had taken
        // the scope.
        store.Record = new OwnershipTuple("own_b", grant.Generation + 1, 0, false);
        Assert.False(await lease.RenewAsync(default));
        Assert.Equal(AuthorityLeaseState.Retired, lease.State);
        Assert.True(lease.RetiredToken.IsCancellationRequested);
        // Releasing after retirement returns false and leaves own_b's record in place.
        Assert.False(await lease.ReleaseAsync(default));
        Assert.Equal("own_b", store.Record.Owner);
    }
}
