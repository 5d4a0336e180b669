namespace VelbeTec.Platform.Cli.Scaffolding;

/// <summary>
/// A finished child process: its exit code and what it printed (stderr, then stdout), trimmed. A program that could
/// not be started at all is a failed result whose diagnostics say why.
/// </summary>
public sealed record ProcessResult(int ExitCode, string Diagnostics)
{
    /// <summary>The exit code a program that could not be started reports.</summary>
    public const int NotStarted = -1;

    public bool Ok => ExitCode == 0;
}
