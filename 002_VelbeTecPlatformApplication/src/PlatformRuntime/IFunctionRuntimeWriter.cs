using System;
using System.Collections.Generic;
using System.IO;
using VelbeTec.Platform.Domain.Functions;

namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>Inputs for starting a Cloud Run function deployment.</summary>
public sealed record StartDeploymentRequest(
    string ProjectId,
    string Slug,
    string Kind,
    string Language,
    Stream SourceTarGz,
    string TargetEnv,
    IReadOnlyDictionary<string, string>? EnvVars = null,
    IReadOnlyList<string>? Secrets = null,
    VelbeTec.Platform.Domain.Functions.ManifestScaling? Scaling = null,
    IReadOnlyList<ManifestTrigger>? Triggers = null,
    string? Tag = null,
    string? DeployedBy = null);

/// <summary>Minimal scaling view the runtime writer sees.</summary>
public sealed record CloudRunScalingTarget(
    string Policy,
    int DesiredReplicas,
    int MinReplicas,
    int MaxReplicas);

/// <summary>One row of Cloud Run function deployment state.</summary>
public sealed record DeploymentInfo(
    string Id,
    string ProjectId,
    string Slug,
    string Kind,
    string Phase,
    string Message,
    string? RuntimeUrl,
    string? PublicUrl,
    string? ImageTag,
    DateTime StartedAt,
    DateTime UpdatedAt,
    string? Tag = null,
    string? Env = null);

/// <summary>A row from the runtime score store (leaderboard slot).</summary>
public sealed record RuntimeScoreRow(
    string ExternalId,
    string DisplayName,
    long Score,
    DateTime RecordedAt);
