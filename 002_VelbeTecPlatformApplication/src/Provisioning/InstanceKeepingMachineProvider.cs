namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// Decorates a <see cref="IMachineProvider"/> for a cluster whose instances
/// are retired by hand: deleting one is refused before anything reaches the
/// cloud driver.
/// </summary>
public sealed class InstanceKeepingMachineProvider : IMachineProvider
{
    /// <summary>
    /// Every member forwards to Inner except DestroyAsync. That method is not async, so it throws
    /// at the call rather than returning a faulted task, and the caller sees the exception before
    /// any await. For never wraps an already guarded provider twice.
    /// </summary>
    public InstanceKeepingMachineProvider(IMachineProvider inner) => Inner = inner;

    /// <summary>The wrapped provider.</summary>
    public IMachineProvider Inner { get; }

    public string Name => Inner.Name;

    public Task<ProviderMachineRef> CreateAsync(MachineCreateSpec spec, CancellationToken ct) =>
        Inner.CreateAsync(spec, ct);

    public Task<ProviderMachineInspection> InspectAsync(
        string providerMachineId, CancellationToken ct) =>
        Inner.InspectAsync(providerMachineId, ct);

    /// <summary>
    /// Refused, in every situation — a shrinking pool, a cancelled create,
    /// a pool being released. The exception says that retirement is manual.
    /// </summary>
    public Task DestroyAsync(string providerMachineId, CancellationToken ct) =>
        throw new MachineProviderException(
            MachineProviderFailureKind.RetirementManual,
            $"destroy of {providerMachineId} refused: machine retirement is manual on this cluster");

    public Task<IReadOnlyList<ProviderMachineRef>> ListAsync(string poolId, CancellationToken ct) =>
        Inner.ListAsync(poolId, ct);

    public MachineStartupMaterial RenderStartup(MachineCreateSpec spec) => Inner.RenderStartup(spec);

    /// <summary>
    /// The provider the composition root should register: <paramref name="provider"/>
    /// unchanged under automatic retirement or when already guarded, guarded otherwise.
    /// </summary>
    public static IMachineProvider For(
        IMachineProvider provider, MachineRetirementMode retirement) =>
        retirement == MachineRetirementMode.Automatic || provider is InstanceKeepingMachineProvider
            ? provider
            : new InstanceKeepingMachineProvider(provider);
}
