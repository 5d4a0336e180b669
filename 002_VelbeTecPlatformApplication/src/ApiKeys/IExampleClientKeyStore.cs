using VelbeTec.Platform.Domain.ApiKeys;

namespace VelbeTec.Platform.Application.ApiKeys;

public interface IExampleClientKeyStore
{
    Task AddAsync(ExampleClientKey entry, CancellationToken ct);
    /// <summary>
    /// Deletes by key id alone, with no project or environment scope.
    /// </summary>
    Task DeleteByKeyIdAsync(string keyId, CancellationToken ct);

    /// <summary>First remembered plaintext secret for this project in any env.</summary>
    Task<string> GetFirstSecretForProjectAsync(string projectId, CancellationToken ct);
}
