namespace VelbeTec.Platform.Cli.Scaffolding;

/// <summary>The SDK channels the shelled CLI can resolve.</summary>
public enum SdkChannel
{
    /// <summary>
    /// Only these two channels can be resolved; any other is not representable.
    /// </summary>
    Stable,
    Dev,
}
