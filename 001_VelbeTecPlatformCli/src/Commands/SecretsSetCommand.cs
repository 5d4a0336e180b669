using System.ComponentModel;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

/// <summary>
/// <c>velbetec secrets set NAME [--env env]</c> — create the secret on first use, rotate it
/// afterwards. Rotating restarts every function that references it.
///
/// The value is never an argv argument — it would survive in shell history and the
/// process table. Two sources, in order:
///   1. stdin has a pipe/redirect:  printf %s "$VALUE" | velbetec secrets set NAME
///   2. otherwise:                  a masked interactive prompt
/// --no-prompt refuses the latter (agents always have a pipe).
///
/// There is deliberately no --value flag.
/// </summary>
public sealed class SecretsSetCommand : PlatformCommand<SecretsSetCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<NAME>")]
        [Description("Secret name (UPPER_SNAKE_CASE).")]
        public string Name { get; init; } = string.Empty;

        [CommandOption("--env <ENV>")]
        [Description("Target env: dev | prod. Defaults to the logged-in session's env.")]
        public string? Env { get; init; }

        public override ValidationResult Validate() =>
            string.IsNullOrWhiteSpace(Name)
                ? ValidationResult.Error("NAME is required")
                : ValidationResult.Success();
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings settings, CancellationToken cancellationToken)
    {
        var env = ResolveEnv(settings.Env);

        string value;
        // A pipe or redirect always wins, even in an interactive terminal, so scripts never hit
        // the prompt.
        if (Console.IsInputRedirected)
        {
            // Piped: no echo, no prompt, nothing in argv. The value path an agent uses.
            value = (await Console.In.ReadToEndAsync(cancellationToken)).TrimEnd('\r', '\n');
        }
        else
        {
            // This throws under --no-prompt, before any prompt appears, so an agent without a pipe
            // gets a clear error instead of a hang.
            RequireNoPrompt("the secret value", "pipe the value on stdin, e.g. `printf %s \"$VALUE\" | velbetec secrets set NAME --json`.");
            value = AnsiConsole.Prompt(
                new TextPrompt<string>($"Value for [bold]{Markup.Escape(settings.Name)}[/] ([dim]{Markup.Escape(env)}[/]):")
                    .Secret());
        }

        // An empty pipe, or a value made only of newlines, lands here and is refused before any
        // network call.
        if (string.IsNullOrEmpty(value))
        {
            throw new CliError(
                "empty secret value", exitCode: ExitCodes.Generic,
                hint: "pipe it in or type it at the prompt — never pass it as an argument.",
                code: "empty_secret_value");
        }

        var client = CreateClient();
        // Names are matched exactly, with ordinal and case-sensitive comparison. "api_key" does
        // not match "API_KEY", so it creates a new secret.
        var existing = (await client.ListSecretsAsync(env, cancellationToken))
            .FirstOrDefault(s => s.Name == settings.Name);

        string action;
        if (existing is null)
        {
            // The null argument is passed in the fourth position of CreateSecretAsync.
            await client.CreateSecretAsync(env, settings.Name, value, null, cancellationToken);
            action = "created";
        }
        else
        {
            // A rotation targets the secret's id from the list, so the secret keeps its identity
            // and its bindings.
            await client.SetSecretValueAsync(env, existing.Id, value, cancellationToken);
            action = "rotated";
        }

        if (JsonMode)
        {
            CliOutput.WriteJson(new { name = settings.Name, env, action });
            return ExitCodes.Success;
        }

        CliOutput.MarkupLine(
            $"[green]✓[/] {action} [bold]{Markup.Escape(settings.Name)}[/] in [dim]{Markup.Escape(env)}[/]. " +
            "Dependent functions are rolling-restarting.");
        return ExitCodes.Success;
    }
}
