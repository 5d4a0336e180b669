/*
 * Lists the functions in the resolved env, as a JSON array or as a table with a coloured status
 * column. Each row's public URL is built by PublicUrl from the function's kind, its slug and the
 * configured API URL.
 */
using System.ComponentModel;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

public sealed class FunctionsListCommand : PlatformCommand<FunctionsListCommand.Settings>
{
    protected override async Task<int> RunAsync(CommandContext context, Settings settings, CancellationToken ct)
    {
        var targetEnv = ResolveEnv(settings.Env);
        // A null reply is replaced with an empty array. As a result, JSON mode prints [] and text
        // mode prints the no-functions message.
        var rows = await CreateClient(targetEnv).ListFunctionsAsync(ct) ?? Array.Empty<PlatformFunctionDto>();

        if (JsonMode)
        {
            // The url field depends on kind. For cloud_function it comes from
            // Config.PublicFunctionUrl. For any other kind it is the API URL with trailing slashes
            // trimmed, plus "/games/" and the slug; for example, slug arena gives
            // "<api>/games/arena".
            CliOutput.WriteJson(rows.Select(f => new
            {
                slug = f.Slug,
                kind = f.Kind,
                language = f.Language,
                deploy_status = f.DeployStatus,
                url = PublicUrl(f),
                id = f.Id,
            }).ToArray());
            return CliExit.Success;
        }

        if (rows.Length == 0)
        {
            CliOutput.MarkupLine("[yellow]No platform functions.[/]");
            return CliExit.Success;
        }

        var table = new Table()
            .AddColumn("slug").AddColumn("kind").AddColumn("lang").AddColumn("status").AddColumn("url").AddColumn("id");
        foreach (var r in rows)
        {
            // Any status other than deployed, failed or building renders grey.
            var statusColour = r.DeployStatus switch
            {
                "deployed" => "green",
                "failed" => "red",
                "building" => "yellow",
                _ => "grey",
            };
            table.AddRow(
                Markup.Escape(r.Slug),
                Markup.Escape(r.Kind),
                Markup.Escape(string.IsNullOrWhiteSpace(r.Language) ? "-" : r.Language),
                $"[{statusColour}]{Markup.Escape(r.DeployStatus)}[/]",
                Markup.Escape(PublicUrl(r)),
                Markup.Escape(r.Id));
        }
        CliOutput.Render(table);
        return CliExit.Success;
    }

    // Platform-host URL the way end users hit it.
    private string PublicUrl(PlatformFunctionDto f)
        => f.Kind == "cloud_function"
            ? Config.PublicFunctionUrl(f.Slug)
            : Config.ResolvedApiUrl.TrimEnd('/') + "/games/" + f.Slug;

    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--env <ENV>")]
        [Description("Target env: dev | prod. Defaults to the logged-in session's env.")]
        public string? Env { get; init; }
    }
}
