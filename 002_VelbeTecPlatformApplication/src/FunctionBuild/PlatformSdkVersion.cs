using System.Reflection;

namespace VelbeTec.Platform.Application.FunctionBuild;

/// <summary>
/// The published SDK version baked into this runtime. Function-build writes
/// <c>"VelbeTec.Platform.*": "[{Current}]"</c> into a build's
/// <c>sdk-versions.json</c> pin set so a deployed function recompiles
/// byte-identically, immune to whatever the platform later pushes to the
/// host's floating alias.
/// </summary>
/// <remarks>
/// Single source of truth is <c>SdkVersion.props</c>
/// (<c>&lt;VelbeTecSdkVersion&gt;</c>), which the csproj imports. The value is
/// read back from an <see cref="AssemblyMetadataAttribute"/>, so it travels
/// with the assembly.
/// </remarks>
public static class PlatformSdkVersion
{
    /// <summary>
    /// Must equal the AssemblyMetadata key that SdkVersion.props emits. If they differ, Current
    /// cannot resolve.
    /// </summary>
    public const string MetadataKey = "VelbeTecSdkVersion";

    /// <summary>
    /// This is evaluated once, at type initialization. If the value is missing or blank, the first
    /// access fails with a TypeInitializationException, and every later access fails the same way.
    /// </summary>
    public static string Current { get; } = typeof(PlatformSdkVersion).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>()
        .FirstOrDefault(a => a.Key == MetadataKey)?.Value?.Trim()
        is { Length: > 0 } resolved
            ? resolved
            : throw new InvalidOperationException(
                $"{MetadataKey} is not baked into VelbeTec.Platform.Application. "
                    + "Its csproj must import ../SdkVersion.props and emit the "
                    + "AssemblyMetadata attribute; without it the function build "
                    + "has no exact SDK version to pin.");
}
