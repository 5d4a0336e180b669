/*
 * Declares the contract for API keys within one project and environment: paged listing and
 * activity, lookup by keyId, and the create, rename, revoke, undo-revoke and rotate lifecycle.
 */
using VelbeTec.Platform.Application.ApiKeys;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;

namespace VelbeTec.Platform.Application.Abstractions;

public interface IApiKeysService
{
    Task<Page<ApiKeyDto>> ListAsync(string projectId, string env, ApiKeysFilter f, CancellationToken ct);
    Task<ApiKeyDto> GetAsync(string projectId, string env, string keyId, CancellationToken ct);
    /// <summary>
    /// Create and rotate return ApiKeyWithSecretDto, while the other calls return ApiKeyDto; each
    /// mutating call takes an optional OperatorRef actor after the token, null when omitted.
    /// </summary>
    Task<ApiKeyWithSecretDto> CreateAsync(string projectId, string env, ApiKeyCreateRequest req, CancellationToken ct, OperatorRef? actor = null);
    Task<ApiKeyDto> RenameAsync(string projectId, string env, string keyId, ApiKeyRenameRequest req, CancellationToken ct, OperatorRef? actor = null);
    Task<ApiKeyDto> RevokeAsync(string projectId, string env, string keyId, CancellationToken ct, OperatorRef? actor = null);
    Task<ApiKeyDto> UndoRevokeAsync(string projectId, string env, string keyId, CancellationToken ct, OperatorRef? actor = null);
    Task<ApiKeyWithSecretDto> RotateAsync(string projectId, string env, string keyId,  CancellationToken ct, OperatorRef? actor = null);
    Task<Page<ApiKeyActivityEntryDto>> ActivityAsync(string projectId, string env, ApiKeyActivityFilter f, CancellationToken ct);
}
