/*
 * Reports the session state. With no refresh token, it prints the platform and CLI version and
 * exits Failure, in JSON mode too, where the payload has logged_in false. Otherwise it makes one
 * project-scoped call to check the session. If that call throws, the app's exception handler
 * reports the error instead of this status. Payload supplies the JSON output in both cases.
 */
using VelbeTec.Platform.Cli.Configuration;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

public sealed class StatusCommand : PlatformCommand<StatusCommand.Settings>
{
    protected override bool RequiresLogin => false;

    protected override async Task<int> RunAsync(CommandContext context, Settings settings, CancellationToken ct)
    {
        var cfg = Config;
        // Only the refresh token decides this, unlike logout, which also counts the access token.
        if (string.IsNullOrWhiteSpace(cfg.RefreshToken))
        {
            if (JsonMode) { CliOutput.WriteJson(Payload(cfg, false)); return CliExit.Failure; }
            CliOutput.MarkupLine("[yellow]Not logged in.[/] Run [bold]velbetec login[/].");
            CliOutput.MarkupLine($"[dim]platform:[/] {Markup.Escape(PlatformLine(cfg))}");
            CliOutput.MarkupLine($"[dim]cli:[/]      {Markup.Escape(CliVersion.Display)}");
            return CliExit.Failure;
        }

        // Verify by calling a project-scoped endpoint.
        await CreateClient().ListFunctionsAsync(ct);

        // Reaching this line means the verifying call returned without throwing. Its result is
        // discarded.
        if (JsonMode) { CliOutput.WriteJson(Payload(cfg, true)); return CliExit.Success; }
        CliOutput.MarkupLine("[green]Logged in.[/]");
        CliOutput.MarkupLine($"[dim]platform:[/] {Markup.Escape(PlatformLine(cfg))}");
        // Names missing from the config show as "—" rather than an empty field.
        CliOutput.MarkupLine($"[dim]project:[/]  {Markup.Escape(cfg.ProjectName ?? "—")}");
        CliOutput.MarkupLine($"[dim]org:[/]      {Markup.Escape(cfg.OrgName ?? "—")}");
        CliOutput.MarkupLine($"[dim]env:[/]      {Markup.Escape(cfg.Env ?? "—")}");
        CliOutput.MarkupLine($"[dim]session:[/]  {Markup.Escape(cfg.SessionSource)}");
        CliOutput.MarkupLine($"[dim]cli:[/]      {Markup.Escape(CliVersion.Display)}");
        return CliExit.Success;
    }

    /// <summary>
    /// Builds the API URL followed by a label for where that URL came from.
    /// </summary>
    private static string PlatformLine(CliConfig cfg) =>
        $"{cfg.ResolvedApiUrl} ({CliConfig.Label(cfg.ResolvedApiUrlSource)})";

    /// <summary>
    /// cli_version uses CliVersion.Current and commit separately, while the text lines show
    /// CliVersion.Display.
    /// </summary>
    private static object Payload(CliConfig cfg, bool loggedIn) => new
    {
        logged_in = loggedIn,
        platform_url = cfg.ResolvedApiUrl,
        platform_source = CliConfig.Label(cfg.ResolvedApiUrlSource),
        cli_version = CliVersion.Current,
        cli_commit = CliVersion.Commit,
        org = cfg.OrgName,
        project = cfg.ProjectName,
        env = cfg.Env,
        source = cfg.SessionSource,
    };

    public sealed class Settings : GlobalSettings;
}
