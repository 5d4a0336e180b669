using System.Linq;
using System.Reflection;

namespace VelbeTec.Platform.Cli.Scaffolding;

/// <summary>
/// Which flavour of the platform SDK a scaffold depends on - the stable line, or the
/// <c>-dev</c> prerelease line.
///
/// Decided once, when the CLI is built, and read back from the assembly metadata. An
/// unparseable baked value is a build-pipeline bug.
/// </summary>
public static class SdkChannels
{
    /// <summary>The <c>AssemblyMetadata</c> key the CLI build bakes the channel under.</summary>
    public const string BakedKey = "VelbeTecSdkChannel";

    /// <summary>The channel label the dev builds carry (<c>&lt;bump&gt;-dev.&lt;build&gt;</c>).</summary>
    public const string DevPrereleaseLabel = "dev";

    /// <summary>The channel this CLI was built for, read off the baked assembly metadata.</summary>
    public static SdkChannel Baked { get; } = Parse(
        typeof(SdkChannels).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == BakedKey)
            ?.Value);

    /// <summary>
    /// Parses the baked channel - exposed for tests, which is where the strict message is
    /// pinned.
    /// </summary>
    public static SdkChannel Parse(string? value)
    {
        // A missing attribute and a blank value both become an empty string here, which the switch
        // maps to stable; casing and surrounding spaces are ignored, so " DEV " reads as dev.
        var trimmed = (value ?? string.Empty).Trim().ToLowerInvariant();
        // Anything else throws, and because Baked is a static property initializer, the first read
        // of Baked fails the whole CLI rather than silently picking a channel.
        return trimmed switch
        {
            "" or "stable" => SdkChannel.Stable,
            DevPrereleaseLabel => SdkChannel.Dev,
            _ => throw new System.InvalidOperationException(
                $"{BakedKey} is '{trimmed}'; the CLI is built with -p:{BakedKey}=stable or -p:{BakedKey}=dev."),
        };
    }

    /// <summary>
    /// The version an SDK reference pins, and the <c>dotnet add package</c> constraint that
    /// reaches it. A dev CLI tracks the current <c>-dev</c> line with a <b>floating</b> pin -
    /// <c>&lt;bump&gt;-dev.*</c>, not a frozen snapshot - so NuGet resolves it to the highest
    /// matching published version.
    ///
    /// Stable scaffolds keep their exact pin.
    /// </summary>
    public static string SdkPackagePin(SdkChannel channel) =>
        channel == SdkChannel.Dev
            ? VelbeTec.Platform.Application.FunctionBuild.PlatformSdkVersion.Current + "-dev.*"
            : VelbeTec.Platform.Application.FunctionBuild.PlatformSdkVersion.Current;
}
