/*
 * Immutable records that carry audit-log data: a context naming module, project, entity and
 * environment, a filter with cursor and limit, and entries whose actor, field-level diffs and
 * request details describe one recorded action.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json;
using VelbeTec.Platform.Application.Common;
namespace VelbeTec.Platform.Application.AuditLog;
#pragma warning disable CS1591
public sealed record AuditContextDto(
    string Module,
    string? ProjectId,
    string? Entity,
    string Env);

/// <summary>
/// Limit defaults to PageLimit.Default when a caller omits it.
/// </summary>
public sealed record AuditLogFilter(
    string? User,
    string? Action,
    string? Target,
    DateTime? From,
    DateTime? To,
    string? Q,
    string? Cursor,
    int Limit = PageLimit.Default);

public sealed record AuditActorDto(string Id, string Email, string Name);
/// <summary>
/// Before and After are typed as object, so a diff can hold any value kind, or null.
/// </summary>
public sealed record AuditDiffDto(string Field, object? Before, object? After);

public sealed record AuditEntryDto(
    string Id,
    DateTime At,
    AuditActorDto? Actor,
    string Action,
    string? TargetKind,
    string? TargetId,
    string? TargetName,
    string? ProjectId,
    string Env,
    string? Detail,
    IReadOnlyList<AuditDiffDto> Diff,
    string? Ip,
    string? UserAgent);

#pragma warning restore CS1591
