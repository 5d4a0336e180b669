namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>Outcome of a Cloud Run apply (see <see cref="CloudRunApplyResult"/>).</summary>
public enum CloudRunApplyStatus
{
    Live,
    Applying,
    Rejected
}

/// <summary>Broad gateway-side failure class of an upstream function call.</summary>
public enum GatewayFailureKind
{
    Timeout,
    Upstream5xx,
    Transport
}
