using VelbeTec.Platform.Application.StateAuthority;

namespace VelbeTec.Platform.Tests.Library.L8to13;

/// <summary>An in-memory ownership record: every write is a compare-and-swap against the held tuple.</summary>
public sealed class FakeOwnershipStore : IAuthorityOwnershipStore
{
    private readonly object _gate = new();
    public OwnershipTuple Record { get; set; } = new("", 0, 0, Released: true);
    /// <summary>Commits the next renewal but answers as if it had not.</summary>
    public bool LoseNextRenewalAnswer { get; set; }

    public Task<OwnershipTuple> ObserveAsync(string domain, CancellationToken ct) { lock (_gate) return Task.FromResult(Record); }

    public Task<OwnershipTuple> TryAcquireAsync(string domain, OwnershipTuple observed, string owner, CancellationToken ct)
    {
        lock (_gate)
        {
            if (Record != observed) return Task.FromResult<OwnershipTuple>(null!);
            Record = new OwnershipTuple(owner, Record.Generation + 1, 0, false);
            return Task.FromResult(Record);
        }
    }

    public Task<OwnershipTuple> TryRenewAsync(string domain, OwnershipTuple held, CancellationToken ct)
    {
        lock (_gate)
        {
            if (Record != held) return Task.FromResult<OwnershipTuple>(null!);
            Record = held with { RenewalSequence = held.RenewalSequence + 1 };
            var lost = LoseNextRenewalAnswer;
            LoseNextRenewalAnswer = false;
            return Task.FromResult(lost ? null! : Record);
        }
    }

    public Task<bool> TryReleaseAsync(string domain, OwnershipTuple held, CancellationToken ct)
    {
        lock (_gate)
        {
            if (Record != held) return Task.FromResult(false);
            Record = Record with { Released = true };
            return Task.FromResult(true);
        }
    }

    public Task<bool> TryHandOverAsync(string domain, OwnershipTuple held, AuthorityHandover handover, CancellationToken ct) => TryReleaseAsync(domain, held, ct);
    public Task<AuthorityHandoverRecord> LastHandoverAsync(string domain, CancellationToken ct) => Task.FromResult<AuthorityHandoverRecord>(null!);
    public Task<IReadOnlyList<AuthorityQuarantineEntry>> ListQuarantineAsync(string domain, int limit, CancellationToken ct) => Task.FromResult<IReadOnlyList<AuthorityQuarantineEntry>>([]);
    public Task<IReadOnlyList<AuthorityCarriedEntry>> ListCarriedAsync(string domain, CancellationToken ct) => Task.FromResult<IReadOnlyList<AuthorityCarriedEntry>>([]);
    public Task SettleCarriedAsync(string domain, IReadOnlyList<AuthorityCarriedEntry> applied, IReadOnlyList<(AuthorityCarriedEntry Entry, string Reason)> refused, CancellationToken ct) => Task.CompletedTask;
}
