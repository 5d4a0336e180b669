/*
 * Lists the deploy history of the resolved env. JSON mode writes an array with one object per
 * deploy. Text mode writes a table whose status column is coloured. The "no deploys" message
 * appears only in text mode; in JSON mode an empty history is written as an empty array.
 */
using System.ComponentModel;
using System.Linq;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

public sealed class DeploysListCommand : PlatformCommand<DeploysListCommand.Settings>
{
    protected override async Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
    {
        var targetEnv = ResolveEnv(s.Env);
        // The result is used as an array through Length and Select, so the whole history arrives
        // from one call and no paging is done here.
        var deploys = await CreateClient(targetEnv).ListDeploysAsync(ct);

        if (JsonMode)
        {
            CliOutput.WriteJson(deploys.Select(d => new
            {
                id = d.Id,
                status = d.Status,
                build_status = d.BuildStatus,
                started_at = d.StartedAt,
                finished_at = d.FinishedAt,
                functions = d.FunctionsDeployed,
            }).ToArray());
            return CliExit.Success;
        }

        // An empty history prints a message naming the env and still exits Success.
        if (deploys.Length == 0)
        {
            CliOutput.MarkupLine($"[yellow]No deploys in {Markup.Escape(targetEnv)}.[/]");
            return CliExit.Success;
        }

        var table = new Table()
            .AddColumn("id")
            .AddColumn("status")
            .AddColumn("build_status")
            .AddColumn("functions")
            .AddColumn("started_at");
        foreach (var d in deploys)
        {
            // Only the text table uses this colour. Any status not listed, including an unknown
            // one, renders grey.
            var statusColour = d.Status switch
            {
                "live" => "green",
                "failed" or "cancelled" => "red",
                "archived" or "draining" => "yellow",
                _ => "grey",
            };
            // For example, FunctionsDeployed containing arena and lobby becomes the cell "arena,
            // lobby", and an empty list leaves the cell blank. StartedAt uses the "u" sortable
            // format.
            table.AddRow(
                Markup.Escape(d.Id),
                $"[{statusColour}]{Markup.Escape(d.Status)}[/]",
                Markup.Escape(d.BuildStatus),
                Markup.Escape(string.Join(", ", d.FunctionsDeployed)),
                d.StartedAt.ToString("u"));
        }
        CliOutput.Render(table);
        return CliExit.Success;
    }

    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--env <ENV>")]
        [Description("Target env: dev | prod. Defaults to the logged-in session's env.")]
        public string? Env { get; init; }
    }
}
