/*
 * Immutable result holding an issued token and its expiry time.
 */
namespace VelbeTec.Platform.Application.PlatformRuntime;

using System;

public sealed record IssueSessionResponse(string Token, DateTime ExpiresAt);
