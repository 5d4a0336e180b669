/*
 * Optional criteria for listing authentication attempts, with a date range, a cursor and a page
 * limit.
 */
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Players;

/// <summary>
/// Limit takes PageLimit.Default when a caller leaves it out.
/// </summary>
public sealed record AuthAttemptsFilter(string? PlayerId, string? Result, string? FingerprintHash,
                                   DateTime? Since, DateTime? Until, string? Cursor, int Limit = PageLimit.Default);
