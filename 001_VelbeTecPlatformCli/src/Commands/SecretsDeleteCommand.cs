/*
 * Deletes a named secret from one env. It resolves the env, lists that env's secrets to map the
 * name to an id, then deletes by id. A missing name or a 409 refusal becomes a CliError, and
 * success is reported as JSON or as a markup line.
 */
using System.ComponentModel;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

/// <summary>
/// <c>velbetec secrets delete NAME [--env env]</c> — refused (409) while a function in the
/// SAME env still binds it; a secret is scoped to one env and never crosses envs.
/// </summary>
public sealed class SecretsDeleteCommand : PlatformCommand<SecretsDeleteCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<NAME>")]
        [Description("Secret name to delete.")]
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
        var client = CreateClient();

        // The name match is exact and case-sensitive (string ==). The delete call needs the id, so
        // the name is first resolved through this env's list; a name that exists only in another
        // env is reported as not found.
        var secret = (await client.ListSecretsAsync(env, cancellationToken))
            .FirstOrDefault(s => s.Name == settings.Name);
        if (secret is null)
        {
            throw new CliError(
                $"no secret named {settings.Name} in {env}",
                exitCode: ExitCodes.Generic,
                hint: "list what exists with `velbetec secrets list`.",
                code: "secret_not_found");
        }

        var (deleted, status, body) = await client.DeleteSecretAsync(env, secret.Id, cancellationToken);

        if (!deleted)
        {
            // A 409 is singled out so the user gets the secret_in_use code and its known hint. Any
            // other failed status goes through the generic ApiError translation below.
            if (status == 409)
            {
                throw new CliError(
                    $"{settings.Name} is in use by a function in {env}",
                    exitCode: ExitCodes.Generic,
                    hint: ApiError.KnownCodeHints["secret_in_use"],
                    code: "secret_in_use");
            }
            // reasonPhrase is null because DeleteSecretAsync returns only the success flag, the
            // status and the body.
            throw ApiError.Translate(status, reasonPhrase: null, body, "secret delete");
        }

        // In JSON mode only the JSON object is written, and the method returns before the markup
        // line.
        if (JsonMode)
        {
            CliOutput.WriteJson(new { name = settings.Name, env, deleted = true });
            return ExitCodes.Success;
        }

        CliOutput.MarkupLine($"[green]✓[/] deleted [bold]{Markup.Escape(settings.Name)}[/] from [dim]{Markup.Escape(env)}[/].");
        return ExitCodes.Success;
    }
}
