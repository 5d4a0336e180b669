using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VelbeTec.Platform.Application.Provisioning;

public sealed record LauncherProcess(string DeploymentId, string RoomName, string ImageRef);

/// <summary>
/// The set this cloud machine currently holds: its hosting mode, the processes
/// it is running, and the launcher's own view.
/// </summary>
public sealed record LauncherSyncReport(string HostingMode, bool HoldsWanted, IReadOnlyList<LauncherProcess> Processes,
    string? PullError = null, int? RoomsPerMachine = null, RunningLauncher? Launcher = null);

/// <summary>What the machine is actually running.</summary>
public sealed record RunningLauncher(string ImageRef, string State, string? Error = null);

/// <summary>A process the launcher is asked to start for a deployment.</summary>
public sealed record LauncherProcessStart(string DeploymentId, string DeploymentToken, string ImageRef);

/// <summary>The image ref a launcher boots: <c>reg/project/executor:version@digest</c>, the spawned image's tag.</summary>
public static class ImageRefs
{
    public static string For(ImageVersionGate? images, string projectId, string executorSlug, string version, string? digest = null)
    {
        // A ref from the gate wins; only when there is no gate or it returns null does the bare
        // "exec:1.2" or "exec:1.2@d" form apply.
        var reference = images?.ImageRef(projectId, executorSlug, version, digest);
        if (reference is not null) return reference;
        return string.IsNullOrEmpty(digest) ? executorSlug + ":" + version : $"{executorSlug}:{version}@{digest}";
    }

    public static string TagOf(string imageRef)
    {
        var bare = WithoutDigest(imageRef);
        var colon = bare.LastIndexOf(':');
        // A colon counts as the tag separator only after the last slash, so a registry port is not
        // taken for a tag: "reg:5000/proj/exec:1.2@d" gives "1.2", while "reg:5000/proj/exec" or a
        // ref ending in ':' comes back whole, minus any digest.
        return colon > bare.LastIndexOf('/') && colon < bare.Length - 1 ? bare[(colon + 1)..] : bare;
    }

    public static string DigestOf(string imageRef)
    {
        // Splits at the first '@', so everything after it, including any further '@', is the
        // digest; a ref with no '@' has an empty digest.
        var at = imageRef.IndexOf('@');
        return at < 0 ? string.Empty : imageRef[(at + 1)..];
    }

    public static string WithoutDigest(string imageRef)
    {
        var at = imageRef.IndexOf('@');
        return at < 0 ? imageRef : imageRef[..at];
    }

    /// <summary>
    /// The part before '@' must match exactly, but a ref without a digest agrees with any digest on
    /// the other side.
    /// </summary>
    public static bool SameBuild(string imageRef, string otherRef)
        => string.Equals(WithoutDigest(imageRef), WithoutDigest(otherRef), StringComparison.Ordinal)
            && DigestsAgree(DigestOf(imageRef), DigestOf(otherRef));

    // An empty digest matches whatever the other ref pins.
    public static bool DigestsAgree(string digest, string otherDigest)
        => digest.Length == 0 || otherDigest.Length == 0 || string.Equals(digest, otherDigest, StringComparison.Ordinal);
}

/// <summary>
/// Moves a pool machine through its lifecycle: booting → ready → in rotation.
/// </summary>
public static class PoolMachineTransitions
{
    /// <summary>
    /// The from-state fixes the order, so ready can only follow booting and rotation only follows
    /// ready.
    /// </summary>
    public static Task<bool> MarkReadyAsync(this IPoolMachineStore store, string machineId, DateTime at, CancellationToken ct)
        => store.TryTransitionAsync(machineId, "booting", "ready", at, null, ct);

    public static Task<bool> MarkInRotationAsync(this IPoolMachineStore store, string machineId, DateTime at, CancellationToken ct)
        => store.TryTransitionAsync(machineId, "ready", "in_rotation", at, null, ct);
}

/// <summary>
/// The settings a cloud machine's start-up set carries: the platform API URL,
/// the executor slug, the deployment token, the hosting mode and, for a group
/// machine, the function its executors share.
/// </summary>
public sealed record MachineStartupEnvironment(string ApiUrl, string ExecutorSlug, string DeploymentToken,
    string HostingMode = MachineStartupEnvironment.HostingModeMultiRoom, string? FunctionId = null)
{
    public const string HostingModeVariable = "VELBETEC_HOSTING_MODE";
    public const string HostingModeMultiRoom = "multi-room";
    public const string HostingModeProcessPerRoom = "process-per-room";
    public const string FunctionIdVariable = "PLATFORM_FUNCTION_ID";
    public const string LauncherImageRefVariable = "VELBETEC_LAUNCHER_IMAGE_REF";
    public const string RoomsPerMachineVariable = "VELBETEC_ROOMS_PER_MACHINE";

    public bool StartsAProcessPerRoom => HostingMode == HostingModeProcessPerRoom;

    // The fields land in a start-up set of variable assignments: whitespace,
    // a control character, or a comment character would corrupt them.
    public static MachineStartupEnvironment Validated(string apiUrl, string executorSlug, string deploymentToken,
        string? hostingMode = null, string? functionId = null)
    {
        // The raw string is checked as well as the parsed URI, since parsing can accept characters
        // the start-up set cannot carry.
        if (!Uri.TryCreate(apiUrl, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp) || HasUnsafeChars(apiUrl))
            throw new InvalidOperationException("The platform API URL for the machine start-up set is not an absolute http(s) URL.");
        if (string.IsNullOrWhiteSpace(executorSlug) || HasUnsafeChars(executorSlug))
            throw new InvalidOperationException("The executor slug for the machine start-up set is empty or carries whitespace or control characters.");
        if (string.IsNullOrWhiteSpace(deploymentToken) || HasUnsafeChars(deploymentToken))
            throw new InvalidOperationException("The deployment token for the machine start-up set is empty or carries whitespace or control characters.");
        // A null or blank mode means multi-room; any other value must match one of the two names
        // exactly, case included.
        var mode = string.IsNullOrWhiteSpace(hostingMode) ? HostingModeMultiRoom : hostingMode;
        if (mode != HostingModeMultiRoom && mode != HostingModeProcessPerRoom)
            throw new InvalidOperationException($"The hosting mode for the machine start-up set must be '{HostingModeMultiRoom}' or '{HostingModeProcessPerRoom}'; got '{hostingMode}'.");
        // A null function id is allowed, but an empty or blank one is rejected.
        if (functionId is not null && (string.IsNullOrWhiteSpace(functionId) || HasUnsafeChars(functionId)))
            throw new InvalidOperationException("The function id for the machine start-up set is empty or carries whitespace or control characters.");
        return new MachineStartupEnvironment(apiUrl, executorSlug, deploymentToken, mode, functionId);
    }

    private static bool HasUnsafeChars(string value) => value.Any(c => char.IsWhiteSpace(c) || char.IsControl(c) || c == '#');
}
