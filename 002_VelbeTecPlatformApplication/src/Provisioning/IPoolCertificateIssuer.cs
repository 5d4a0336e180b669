namespace VelbeTec.Platform.Application.Provisioning;
/// <summary>Issues wildcard pool certificates through an ACME flow — order, DNS-01 challenge, finalisation and
/// certificate download.</summary>
public interface IPoolCertificateIssuer
{
    /// <summary>Run one complete wildcard issuance. Stateless: the stored result lives in
    /// <see cref="IPoolCertificateStore"/>.</summary>
    Task<IssuedPoolCertificate> IssueAsync(string wildcardName, string challengeName, CancellationToken ct);
}
