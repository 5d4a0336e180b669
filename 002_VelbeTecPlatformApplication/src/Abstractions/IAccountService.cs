/*
 * Declares the contract for the calling operator's own account: reading and renaming the profile,
 * deleting it and undoing that delete, and managing sessions and linked sign-in providers.
 */
using VelbeTec.Platform.Application.Account;

namespace VelbeTec.Platform.Application.Abstractions;

public interface IAccountService
{
    Task<MeProfileDto> GetMeAsync(CancellationToken ct);
    Task<MeProfileDto> UpdateMeNameAsync(string name, CancellationToken ct);
    Task<MeProfileDto> DeleteMeAsync(CancellationToken ct);
    Task<MeProfileDto> UndoDeleteMeAsync(CancellationToken ct);

    Task<OperatorSessionListDto> ListSessionsAsync(CancellationToken ct);
    Task RevokeSessionAsync(string sessionId, CancellationToken ct);
    Task RevokeAllOtherSessionsAsync(CancellationToken ct);
    Task UnlinkProviderAsync(string provider, CancellationToken ct);
}
