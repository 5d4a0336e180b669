/*
 * Holds a moderation reason, the acting user as UserRefDto, and a timestamp.
 */
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerModerationDto(string      Reason,
                                         UserRefDto  Actor,
                                         DateTime    At);
