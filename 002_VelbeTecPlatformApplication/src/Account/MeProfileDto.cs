/*
 * Holds an account's profile fields and provider list, plus a pending state and deletion
 * timestamps that default to null.
 */
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Account;

public sealed record MeProfileDto(
    string Id,
    string Email,
    string Name,
    string AvatarUrl,
    IReadOnlyList<string> Providers,
    PendingStateDto? Pending = null,
    DateTime? DeletedAt = null,
    DateTime? DeletePurgeAt = null);
