/*
 * Lists an env's secrets sorted by name, either as JSON or as a table with the last-set time and
 * the functions using each one. Secret values are not part of either output.
 */
using System.ComponentModel;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

/// <summary>
/// <c>velbetec secrets list [--env env]</c> — names, timestamps, and which functions read
/// each secret. Values never appear: a secret is write-only by design.
/// </summary>
public sealed class SecretsListCommand : PlatformCommand<SecretsListCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--env <ENV>")]
        [Description("Target env: dev | prod. Defaults to the logged-in session's env.")]
        public string? Env { get; init; }
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings settings, CancellationToken cancellationToken)
    {
        var env = ResolveEnv(settings.Env);
        // The ordinal sort is culture-independent, so "B" sorts before "a" because uppercase code
        // points are lower.
        var secrets = (await CreateClient().ListSecretsAsync(env, cancellationToken))
            .OrderBy(s => s.Name, StringComparer.Ordinal)
            .ToArray();

        if (JsonMode)
        {
            // A null InUseBy becomes an empty array, so JSON consumers always see an array. An
            // empty env yields [] here; only the table path prints the "No secrets" message.
            CliOutput.WriteJson(secrets.Select(sec => new
            {
                name = sec.Name,
                last_set_at = sec.LastSetAt,
                in_use_by = sec.InUseBy ?? [],
            }).ToArray());
            return ExitCodes.Success;
        }

        if (secrets.Length == 0)
        {
            CliOutput.MarkupLine($"[yellow]No secrets in {Markup.Escape(env)}.[/]");
            return ExitCodes.Success;
        }

        var table = new Table().AddColumn("name").AddColumn("last_set_at").AddColumn("in_use_by");
        foreach (var secret in secrets)
        {
            var setAt = secret.LastSetAt?.ToString("u") ?? "—";   // "u": invariant yyyy-MM-dd HH:mm:ssZ
            // A null and an empty InUseBy both show as an em dash, the same as a timestamp that
            // was never set.
            var users = secret.InUseBy is { Length: > 0 } ? string.Join(", ", secret.InUseBy) : "—";
            table.AddRow(Markup.Escape(secret.Name), setAt, Markup.Escape(users));
        }
        CliOutput.Render(table);
        CliOutput.MarkupLine("[dim]Values are never shown.[/]");
        return ExitCodes.Success;
    }
}
