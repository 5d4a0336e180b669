namespace VelbeTec.Platform.Application.Provisioning;
/// <summary>Answers "can a process on this host open a TCP connection to this public machine?". A failed
/// connection returns false rather than throwing.</summary>
public interface IMachineReachabilityProbe
{
    /// <summary>
    /// Tests only TCP connectability from this host. A connection failure yields false rather than
    /// an exception.
    /// </summary>
    Task<bool> IsReachableAsync(string publicIp, CancellationToken ct);
}
