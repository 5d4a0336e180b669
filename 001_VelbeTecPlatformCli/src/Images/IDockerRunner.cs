using VelbeTec.Platform.Cli.Scaffolding;

namespace VelbeTec.Platform.Cli.Images;

/// <summary>Docker process seam. Runs docker with the given arguments and optional stdin text.</summary>
public interface IDockerRunner
{
    /// <summary>
    /// standardInput, when given, is passed to docker as text on stdin.
    /// </summary>
    ProcessResult Run(IReadOnlyList<string> arguments, string workingDirectory,
        string? standardInput = null);
}
