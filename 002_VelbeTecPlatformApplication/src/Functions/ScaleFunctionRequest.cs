/*
 * Wraps a single scaling spec under ScalingCurrent; every spec field is nullable, so a request may
 * omit any setting.
 */
namespace VelbeTec.Platform.Application.Functions;

public sealed record ScaleFunctionRequest(ScaleSpecInput ScalingCurrent);

public sealed record ScaleSpecInput(
    string? Policy,
    int? DesiredReplicas,
    int? MinReplicas,
    int? MaxReplicas);
