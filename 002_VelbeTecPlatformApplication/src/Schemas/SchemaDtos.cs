/*
 * Immutable records carry schema migrations: the stored migration with its target schema,
 * operations, impact and optional per-step convergence results, a cursor-paged list filter, and
 * the create request.
 */
using System.Text.Json.Serialization;

using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Schemas;

public sealed record MigrationConvergenceStepDto(string Op, string ElementId, string? From, string? To, string Status, int Attempts, string? Error);

public sealed record MigrationConvergenceDto(string Status, IReadOnlyList<MigrationConvergenceStepDto> Steps);

/// <summary>
/// Version and Convergence default to null, so callers may omit them positionally.
/// </summary>
public sealed record MigrationDto(string Id, string Status, string Description, SchemaOverviewDto TargetState, IReadOnlyList<MigrationOperationDto> Operations, MigrationImpactDto Impact, DateTime CreatedAt, UserRefDto CreatedBy, DateTime? AppliedAt, DateTime? FailedAt, string? Error, string? Version = null, MigrationConvergenceDto? Convergence = null);
/// <summary>
/// Limit falls back to PageLimit.Default when not given.
/// </summary>
public sealed record MigrationsFilter(string? Status, string? Cursor, int Limit = PageLimit.Default);
public sealed record MigrationCreateDto(string Description, SchemaOverviewDto TargetState);
