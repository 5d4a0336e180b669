/*
 * Immutable records describing secrets and function invocation runs, plus the request bodies for
 * creating a secret and setting its value.
 */
using System;
using System.Collections.Generic;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Functions;

#region Secrets

/// <summary>
/// Carries secret metadata only; no field holds the secret value, which appears only in the two
/// request records below.
/// </summary>
public sealed record SecretDto(
    string Id,
    string Name,
    string Env,
    string? Description,
    DateTime? LastSetAt,
    UserRefDto? LastSetBy,
    IReadOnlyList<string> InUseBy,
    DateTime CreatedAt,
    DateTime UpdatedAt);

public sealed record CreateSecretRequest(string Name, string Value, string? Description);

public sealed record SetSecretValueRequest(string Value, string? Description);

#endregion

#region Invocations

/// <summary>
/// Input and Output are typed as object, so any payload shape can be carried.
/// </summary>
public sealed record InvocationDto(
    string RunId,
    string FunctionId,
    string ReplicaId,
    string Region,
    InvocationTriggerDto Trigger,
    string Status,
    DateTime StartedAt,
    int DurationMs,
    bool ColdStart,
    string? Error,
    object? Input,
    object? Output);

public sealed record InvocationTriggerDto(string Type, string? Source);

#endregion
