namespace VelbeTec.Platform.Cli.Scaffolding;

/// <summary>Shells a child process and returns its captured result.</summary>
public interface IProcessRunner
{
    /// <summary>
    /// arguments is a list of separate entries and is not one joined command string.
    /// </summary>
    ProcessResult Run(string fileName, IReadOnlyList<string> arguments, string workingDirectory);
}
