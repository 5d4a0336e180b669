using Spectre.Console.Cli;
using VelbeTec.Platform.Cli.Output;

namespace VelbeTec.Platform.Cli;

/// <summary>What <see cref="CliApp"/> decides before and after Spectre runs a command.</summary>
public static class CliStartup
{
    /// <summary>True when the raw arguments ask for <c>--json</c>; arguments after a bare <c>--</c> are not options.</summary>
    public static bool WantsJson(string[] args) =>
        args.TakeWhile(a => a != "--").Any(a => a == "--json" || a.Equals("--json=true", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Spectre's own parse and validation failures (the <see cref="CommandAppException"/> family) are usage errors;
    /// everything else is mapped by <see cref="CliErrors.FromException"/>.
    /// </summary>
    public static CliError Translate(Exception ex) => ex switch
    {
        CommandAppException usage => new CliError(
            usage.Message.Trim().TrimEnd('.'),
            hint: "see `velbetec --help`, or `--help` after the command, for its arguments and options.",
            code: "usage_error"),
        _ => CliErrors.FromException(ex),
    };
}
