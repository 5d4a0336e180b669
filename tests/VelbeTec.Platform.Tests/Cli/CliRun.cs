using System.Runtime.InteropServices;
using System.Text.Json;
using Spectre.Console;
using VelbeTec.Platform.Cli;
using VelbeTec.Platform.Cli.Configuration;
using VelbeTec.Platform.Cli.Output;

namespace VelbeTec.Platform.Tests.Cli;

/// <summary>The CLI's own command tree run in-process, with its output captured. CLI tests share
/// the process's console and environment, so they run one at a time in this collection.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class CliRun
{
    public const string Name = "cli";

    /// <summary>A run's exit code and output; <see cref="Json"/> is stdout parsed (null when empty), <see cref="Code"/>
    /// the code of the JSON error on stderr.</summary>
    public sealed record Result(int Exit, string Out, string Err)
    {
        public JsonElement? Json => string.IsNullOrWhiteSpace(Out) ? null : JsonDocument.Parse(Out).RootElement.Clone();
        public string? Code => JsonDocument.Parse(Err).RootElement.GetProperty("error").GetProperty("code").GetString();
    }

    /// <summary>Commands read stdin, and refuse to prompt, only when it is not a terminal, as in a script. Run from
    /// a terminal, the test process's own stdin is one, so it is pointed at /dev/null before any command asks.</summary>
    static CliRun()
    {
        if (!OperatingSystem.IsWindows()) dup2(open("/dev/null", 0), 0);
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int open(string path, int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern int dup2(int oldFd, int newFd);

    public static async Task<Result> RunAsync(string configDir, string? stdin, params string[] args)
    {
        Environment.SetEnvironmentVariable(CliConfig.ConfigDirEnvVar, configDir);
        var (stdout, stderr) = (new StringWriter(), new StringWriter());
        var (oldOut, oldErr, oldIn) = (Console.Out, Console.Error, Console.In);
        Console.SetOut(stdout);
        Console.SetError(stderr);
        Console.SetIn(new StringReader(stdin ?? string.Empty));
        CliOutput.UseJson(false);
        AnsiConsole.Console = AnsiConsole.Create(new AnsiConsoleSettings { Out = new AnsiConsoleOutput(stdout) });
        try
        {
            var exit = await CliApp.RunAsync(args);
            return new Result(exit, stdout.ToString(), stderr.ToString());
        }
        finally
        {
            Console.SetOut(oldOut);
            Console.SetError(oldErr);
            Console.SetIn(oldIn);
        }
    }

    public static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "velbetec-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
