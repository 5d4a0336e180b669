/*
 * Single-field immutable record carrying the fingerprint hash for a rebind request.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerRebindRequest(string FingerprintHash);
