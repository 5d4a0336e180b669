/*
 * Lists the world maps of one environment, either as the raw JSON response or as a summary table.
 * RunAsync passes the --env value through ResolveEnv, fetches the maps with a new client, and in
 * JSON mode writes the response unchanged. Otherwise it walks the response's data array and builds
 * one table row per map.
 */
using System.Text;
using System.Text.Json;
using VelbeTec.Platform.Cli.Configuration;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

public sealed class WorldMapListCommand : PlatformCommand<WorldMapListCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
    {
        var env = ResolveEnv(s.Env);
        var maps = await CreateClient().ListWorldMapsAsync(env, ct);
        if (JsonMode)
        {
            CliOutput.WriteJson(maps);
            return ExitCodes.Success;
        }
        var table = new Table().AddColumn("game server").AddColumn("revision").AddColumn("chunks").AddColumn("servers").AddColumn("vacant");
        foreach (var item in maps.GetProperty("data").EnumerateArray())
        {
            // The servers are collected into a list once so that both the total and the vacant
            // count read it. For example, three servers where one has state "vacant" give servers
            // 3 and vacant 1.
            var servers = item.GetProperty("servers").EnumerateArray().ToList();
            table.AddRow(
                Markup.Escape(item.GetProperty("executor_slug").GetString() ?? ""),
                item.GetProperty("revision").GetInt32().ToString(System.Globalization.CultureInfo.InvariantCulture),
                item.GetProperty("chunks").GetArrayLength().ToString(System.Globalization.CultureInfo.InvariantCulture),
                servers.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
                servers.Count(x => x.GetProperty("state").GetString() == "vacant").ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        CliOutput.Render(table);
        return ExitCodes.Success;
    }
}
