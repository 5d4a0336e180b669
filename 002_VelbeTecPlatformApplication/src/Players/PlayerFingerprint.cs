/*
 * Groups optional Stable and Soft dictionaries of string keys to untyped values.
 */
namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerFingerprint(Dictionary<string, object>? Stable = null,
                                       Dictionary<string, object>? Soft = null);
