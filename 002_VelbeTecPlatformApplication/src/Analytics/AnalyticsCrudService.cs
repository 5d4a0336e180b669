/*
 * Declares two persistence contracts for analytics. The first holds forwarders, each keyed by
 * project, environment and forwarder id, plus each forwarder's dead-letter batches. The second
 * holds one retention config per project, with no environment. The dead-letter methods take a
 * project and forwarder id but no environment, unlike the forwarder methods above them. Both
 * dead-letter methods act on a set of batch ids and return a count.
 */
using VelbeTec.Platform.Domain.Analytics;

namespace VelbeTec.Platform.Application.Analytics;

public interface IForwarderStore
{
    Task<IReadOnlyList<Forwarder>> ListAsync(string projectId, string env, CancellationToken ct);
    Task<Forwarder> FindAsync(string projectId, string env, string forwarderId, CancellationToken ct);
    Task AddAsync(Forwarder forwarder, CancellationToken ct);
    Task<bool> UpdateAsync(Forwarder forwarder, CancellationToken ct);
    Task<bool> RemoveAsync(string projectId, string env, string forwarderId, CancellationToken ct);

    Task<IReadOnlyList<ForwarderDlqBatch>> ListDlqAsync(string projectId, string forwarderId, CancellationToken ct);
    Task<int> ResetDlqRetriesAsync(string projectId, string forwarderId, IReadOnlyCollection<string> batchIds, CancellationToken ct);
    Task<int> RemoveDlqAsync(string projectId, string forwarderId, IReadOnlyCollection<string> batchIds, CancellationToken ct);
}

public interface IRetentionConfigStore
{
    Task<RetentionConfig> GetByProjectAsync(string projectId, CancellationToken ct);
    Task AddAsync(RetentionConfig config, CancellationToken ct);
    Task UpdateAsync(RetentionConfig config, CancellationToken ct);
}
