/*
 * Serves a live pool machine the zone-wide certificate together with its own public hostname.
 * GetAsync finds the machine by deployment id, checks that it belongs to the given project and
 * environment and is live, then loads its pool. It then reads the one certificate stored under the
 * normalized zone and returns it only while it still serves at the injected clock's moment. Every
 * machine in the zone gets the same chain and key; only the hostname differs.
 */
namespace VelbeTec.Platform.Application.Provisioning
{
    using System.Text.Json.Serialization;
    using VelbeTec.Platform.Application.Common;
    using VelbeTec.Platform.Domain.Provisioning;

    /// <summary>
    /// What one pool's certificate gives a machine: its public name, the certificate chain,
    /// the private key, and when the certificate stops serving.
    /// </summary>
    public sealed record MachineTlsMaterialDto(
        [property: JsonPropertyName("public_host")] string PublicHost,
        [property: JsonPropertyName("certificate_chain_pem")] string CertificateChainPem,
        [property: JsonPropertyName("private_key_pem")] string PrivateKeyPem,
        [property: JsonPropertyName("not_after")] DateTime NotAfter);

    public sealed class MachineTlsMaterialService : IMachineTlsMaterialService
    {
        public MachineTlsMaterialService(
            IPoolMachineStore machines,
            IMachinePoolStore pools,
            IPoolCertificateStore certificates,
            string zone,
            Func<DateTime>? now = null)
        {
            _machines = machines;
            _pools = pools;
            _certificates = certificates;
            _zone = zone;
            // The clock can be injected so tests can fix the moment that ServesAt is judged
            // against; it defaults to UTC now.
            _now = now ?? (() => DateTime.UtcNow);
        }

        public async Task<MachineTlsMaterialDto> GetAsync(
            string projectId, string env, string deploymentId, CancellationToken ct)
        {
            var machine = await this._machines.GetAsync(deploymentId, ct);

            // Another project's machine is not found, not unauthorized: existence is not leaked.
            if (machine == null
                || !string.Equals(machine.ProjectId, projectId, StringComparison.Ordinal)
                || !string.Equals(machine.Env, env, StringComparison.Ordinal)
                || !MachineStates.IsLive(machine.State))
            {
                throw DomainException.NotFound("Pool machine");
            }

            // The pool is needed here only to fail when it is missing and to name it in the
            // not-ready error, because the certificate is keyed by zone, not by pool.
            var pool = await this._pools.GetAsync(machine.PoolId, ct)
                ?? throw DomainException.NotFound("Machine pool");

            // A missing store or a blank zone becomes not found rather than a null dereference
            // further down.
            if (this._certificates == null || string.IsNullOrWhiteSpace(this._zone))
            {
                throw DomainException.NotFound("Pool TLS certificate");
            }

            var held = await this._certificates.GetAsync(MachinePublicName.NormalizeZone(this._zone), ct);
            // An expired or half-recorded row gives a not-ready error, which callers can tell
            // apart from not found.
            if (held == null || !held.ServesAt(this._now()))
            {
                throw DomainException.PoolTlsNotReady(pool.Id);
            }

            // Because ServesAt passed, NotAfter has a value and both PEMs are non-empty, so the
            // forced values below hold.
            return new MachineTlsMaterialDto(
                MachinePublicName.For(machine.Id, this._zone),
                held.CertificateChainPem,
                held.PrivateKeyPem,
                held.NotAfter!.Value);
        }

        readonly IPoolMachineStore _machines;
        readonly IMachinePoolStore _pools;
        readonly IPoolCertificateStore? _certificates;
        readonly string? _zone;
        readonly Func<DateTime> _now;
    }
}
