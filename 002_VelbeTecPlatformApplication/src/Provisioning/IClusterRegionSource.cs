namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// Exposes the region a resource is pinned to.
/// </summary>
public interface IClusterRegionSource
{
    /// <summary>
    /// Read-only here; implementers decide whether the value can change.
    /// </summary>
    public string Region { get; }
}
