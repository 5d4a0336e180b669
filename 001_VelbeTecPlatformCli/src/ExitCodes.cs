namespace VelbeTec.Platform.Cli;

/// <summary>Process exit codes every command shares; the deploy codes (3–5) are in <c>DeployOutcome</c>.</summary>
public static class ExitCodes
{
    public const int Success = 0;

    /// <summary>An ordinary failure.</summary>
    public const int Generic = Output.CliError.DefaultExitCode;
}

/// <summary>The two outcomes a command without its own exit-code table returns.</summary>
public static class CliExit
{
    public const int Success = ExitCodes.Success;
    public const int Failure = ExitCodes.Generic;
}
