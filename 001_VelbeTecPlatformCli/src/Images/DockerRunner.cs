using VelbeTec.Platform.Cli.Scaffolding;

namespace VelbeTec.Platform.Cli.Images;

/// <summary>Runs the <c>docker</c> program found on PATH; a docker that cannot be started is a failed result.</summary>
public sealed class DockerRunner : IDockerRunner
{
    public static readonly DockerRunner Default = new();

    public ProcessResult Run(IReadOnlyList<string> arguments, string workingDirectory, string? standardInput = null) =>
        ProcessRunner.Run("docker", arguments, workingDirectory, standardInput);
}
