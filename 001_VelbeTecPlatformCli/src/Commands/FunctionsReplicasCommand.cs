/*
 * Lists a function's replicas, and restarts or stops a single replica. Listing resolves the slug
 * to a function Id first and prints either a JSON array or a table. The restart and stop commands
 * take a replica id directly, so they skip the function lookup and send only the id and
 * environment. Stopping asks for confirmation unless --yes is given.
 */
using System.ComponentModel;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

public sealed class FunctionsReplicasCommand : PlatformCommand<FunctionsReplicasCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<SLUG>")]
        public string Slug { get; init; } = string.Empty;

        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        public override ValidationResult Validate() =>
            string.IsNullOrWhiteSpace(Slug) ? ValidationResult.Error("a function slug is required") : ValidationResult.Success();
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
    {
        var env = ResolveEnv(s.Env);
        var client = CreateClient();
        var fn = await client.ResolveFunctionAsync(s.Slug, env, ct);
        var replicas = await client.ListReplicasAsync(fn.Id, env, ct);

        // JSON output comes before the empty check, so a function with no replicas yields an empty
        // array rather than the yellow message.
        if (JsonMode)
        {
            // Each replica becomes a plain object, and uptimeS is included here although the table
            // below has no column for it.
            CliOutput.WriteJson(replicas.Select(r => new
            {
                id = r.Id,
                region = r.Region,
                status = r.Status,
                startedAt = r.StartedAt,
                uptimeS = r.UptimeS,
            }).ToArray());
            return ExitCodes.Success;
        }

        if (replicas.Length == 0)
        {
            CliOutput.MarkupLine($"[yellow]No replicas for {Markup.Escape(s.Slug)}.[/]");
            return ExitCodes.Success;
        }
        var table = new Table()
            .AddColumn("id").AddColumn("region").AddColumn("status").AddColumn("started_at");
        foreach (var r in replicas)
        {
            // StartedAt can be null; "u" formats a value in the universal sortable pattern
            // (yyyy-MM-dd HH:mm:ssZ), and a missing value shows as a dash so the row keeps four
            // cells.
            table.AddRow(
                Markup.Escape(r.Id),
                Markup.Escape(r.Region),
                Markup.Escape(r.Status),
                r.StartedAt?.ToString("u") ?? "—");
        }
        CliOutput.Render(table);
        return ExitCodes.Success;
    }
}

public sealed class ReplicasRestartCommand : PlatformCommand<ReplicasRestartCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<REPLICA_ID>")]
        public string ReplicaId { get; init; } = string.Empty;

        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        public override ValidationResult Validate() =>
            string.IsNullOrWhiteSpace(ReplicaId) ? ValidationResult.Error("a replica id is required") : ValidationResult.Success();
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
    {
        var env = ResolveEnv(s.Env);
        // The replica id is sent as typed with no lookup against any function, while the
        // environment is still resolved so the call names one environment.
        var dto = await CreateClient().RestartReplicaAsync(s.ReplicaId, env, ct);

        if (JsonMode)
        {
            CliOutput.WriteJson(new { id = dto.Id, status = dto.Status });
            return ExitCodes.Success;
        }
        // The printed id is dto.Id from the response, not the argument that was passed in.
        CliOutput.MarkupLine($"[green]✓[/] restarting replica [bold]{Markup.Escape(dto.Id)}[/] ({Markup.Escape(dto.Status)})");
        return ExitCodes.Success;
    }
}

public sealed class ReplicasStopCommand : PlatformCommand<ReplicasStopCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<REPLICA_ID>")]
        public string ReplicaId { get; init; } = string.Empty;

        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        [CommandOption("-y|--yes")]
        [Description("Skip the confirmation prompt")]
        public bool Yes { get; init; }

        /// <summary>
        /// Blank or whitespace ids are rejected before RunAsync runs.
        /// </summary>
        public override ValidationResult Validate() =>
            string.IsNullOrWhiteSpace(ReplicaId) ? ValidationResult.Error("a replica id is required") : ValidationResult.Success();
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
    {
        // Confirmation precedes client creation, and a declined prompt returns the success code
        // with nothing sent.
        if (!ConfirmOrAbort($"Stop replica [bold]{Markup.Escape(s.ReplicaId)}[/]?",
                "the stop confirmation", "pass --yes to confirm without a prompt.", s.Yes))
            return ExitCodes.Success;

        var env = ResolveEnv(s.Env);
        var dto = await CreateClient().StopReplicaAsync(s.ReplicaId, env, ct);

        if (JsonMode)
        {
            CliOutput.WriteJson(new { id = dto.Id, status = dto.Status });
            return ExitCodes.Success;
        }
        CliOutput.MarkupLine($"[green]✓[/] stopping replica [bold]{Markup.Escape(dto.Id)}[/] ({Markup.Escape(dto.Status)})");
        return ExitCodes.Success;
    }
}
