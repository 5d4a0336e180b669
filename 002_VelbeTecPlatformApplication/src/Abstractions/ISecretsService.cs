using VelbeTec.Platform.Application.Functions;

namespace VelbeTec.Platform.Application.Abstractions;

// Secret store (workspace-scoped operator secrets). Values are never echoed:
// CreateAsync, SetValueAsync and ListAsync return secrets without their
// plaintext. Example projects are read-only.
[ExampleLocked]
public interface ISecretsService
{
    /// <summary>
    /// Scoped to (projectId, env). Returned secrets carry no plaintext.
    /// </summary>
    Task<IReadOnlyList<SecretDto>> ListAsync(string projectId, string env, CancellationToken ct);
    Task<SecretDto> CreateAsync(string projectId, string env, CreateSecretRequest req, CancellationToken ct, OperatorRef? actor = null);
    /// <summary>
    /// The actor is optional on create and set, and delete takes none. SetValueAsync returns a
    /// nullable SecretDto.
    /// </summary>
    Task<SecretDto?> SetValueAsync(string projectId, string env, string secretId, SetSecretValueRequest req, CancellationToken ct, OperatorRef? actor = null);
    Task DeleteAsync(string projectId, string env, string secretId, CancellationToken ct);
}
