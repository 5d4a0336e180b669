using System.ComponentModel;
using System.Diagnostics;

namespace VelbeTec.Platform.Cli.Scaffolding;

/// <summary>Runs a program to completion with its output captured, never through a shell.</summary>
public sealed class ProcessRunner : IProcessRunner
{
    public static readonly ProcessRunner Default = new();

    public ProcessResult Run(string fileName, IReadOnlyList<string> arguments, string workingDirectory) =>
        Run(fileName, arguments, workingDirectory, null);

    /// <summary>
    /// <paramref name="standardInput"/>, when given, is written to the program's stdin, which is then closed.
    /// </summary>
    internal static ProcessResult Run(string fileName, IReadOnlyList<string> arguments, string workingDirectory,
        string? standardInput)
    {
        var info = new ProcessStartInfo(fileName)
        {
            WorkingDirectory = workingDirectory,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = standardInput is not null,
        };
        foreach (var argument in arguments) info.ArgumentList.Add(argument);

        Process process;
        try
        {
            process = Process.Start(info) ?? throw new Win32Exception($"{fileName} did not start");
        }
        catch (Win32Exception ex)
        {
            return new ProcessResult(ProcessResult.NotStarted, $"could not start `{fileName}`: {ex.Message}");
        }

        using (process)
        {
            // Both streams are drained concurrently so a full pipe never blocks the child.
            var stdout = process.StandardOutput.ReadToEndAsync();
            var stderr = process.StandardError.ReadToEndAsync();
            if (standardInput is not null)
            {
                try
                {
                    process.StandardInput.Write(standardInput);
                    process.StandardInput.Close();
                }
                catch (IOException)
                {
                    // The program exited without reading its input; its exit code tells what happened.
                }
            }
            process.WaitForExit();
            var diagnostics = string.Join("\n", new[] { stderr.Result.Trim(), stdout.Result.Trim() }.Where(s => s.Length > 0));
            return new ProcessResult(process.ExitCode, diagnostics);
        }
    }
}
