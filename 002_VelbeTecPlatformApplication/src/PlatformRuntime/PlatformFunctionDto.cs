/*
 * Immutable view of a function, with kind, language and deploy status kept as plain strings and
 * with creation and update timestamps.
 */
namespace VelbeTec.Platform.Application.PlatformRuntime;

using System;

public sealed record PlatformFunctionDto(
    string Id,
    string ProjectId,
    string Name,
    string Slug,
    string Kind,
    string Language,
    string RuntimeUrl,
    string DeployStatus,
    DateTime CreatedAt,
    DateTime UpdatedAt);
