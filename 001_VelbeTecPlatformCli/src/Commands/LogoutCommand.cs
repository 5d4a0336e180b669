/*
 * Logs the user out locally. It clears and saves the config only when a refresh or access token is
 * present, then reports whether a session existed. Every path exits Success, so running it twice
 * is not an error.
 */
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

public sealed class LogoutCommand : PlatformCommand<LogoutCommand.Settings>
{
    /// <summary>
    /// These two overrides let the command run with no session, which is the usual state when
    /// logout repeats.
    /// </summary>
    protected override bool RequiresLogin => false;
    protected override bool AcceptsEnvironmentKey => false;

    protected override Task<int> RunAsync(CommandContext context, Settings settings, CancellationToken ct)
    {
        var cfg = Config;
        // Either token counts as logged in, so a config holding only one of them is still cleared.
        var wasLoggedIn = !string.IsNullOrWhiteSpace(cfg.RefreshToken) || !string.IsNullOrWhiteSpace(cfg.AccessToken);
        if (wasLoggedIn)
        {
            cfg.Clear();
            cfg.Save();
        }

        if (JsonMode) { CliOutput.WriteJson(new { logged_out = true, was_logged_in = wasLoggedIn }); return Task.FromResult(CliExit.Success); }
        CliOutput.MarkupLine(wasLoggedIn ? "[green]✓[/] logged out." : "[dim]already logged out.[/]");
        return Task.FromResult(CliExit.Success);
    }

    public sealed class Settings : GlobalSettings;
}
