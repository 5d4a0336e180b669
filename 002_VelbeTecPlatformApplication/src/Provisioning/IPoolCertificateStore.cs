namespace VelbeTec.Platform.Application.Provisioning;
/// <summary>Access to the <c>pool_certificates</c> table. Every method is keyed by the certificate's apex
/// domain.</summary>
public interface IPoolCertificateStore
{
    /// <summary>The row for an apex, or null (never issued).</summary>
    Task<PoolCertificateRecord?> GetAsync(string domain, CancellationToken ct);
    /// <summary>Every apex with a pool certificate row.</summary>
    Task<IReadOnlyList<string>> ListDomainsAsync(CancellationToken ct);
    /// <summary>First issuance or renewal: a complete pair exists.</summary>
    Task SaveIssuedAsync(string domain, IssuedPoolCertificate issued, DateTime at, CancellationToken ct);
    /// <summary>An issuance attempt failed before a complete pair existed.</summary>
    Task RecordFailureAsync(string domain, string errorKind, DateTime at, DateTime nextAttemptAt, CancellationToken ct);
    /// <summary>Hard-delete one apex's certificate row.</summary>
    Task DeleteAsync(string domain, CancellationToken ct);
}
