/*
 * Four commands change a function's lifecycle: redeploy, roll back to an earlier deploy, enable
 * and disable. Each validates its settings, resolves the environment and creates a client, then
 * turns the slug into a function record. It then makes one client call with that record's Id and
 * the environment. Rollback and disable ask for confirmation first, which --yes skips, and a
 * declined prompt still returns the success code. Each result is printed as a JSON object when
 * JsonMode is set, or otherwise as one escaped markup line.
 */
using System.ComponentModel;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

public sealed class FunctionsRedeployCommand : PlatformCommand<FunctionsRedeployCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<SLUG>")]
        public string Slug { get; init; } = string.Empty;

        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        /// <summary>
        /// Whitespace-only slugs fail here as well as empty ones, so RunAsync never looks up a
        /// blank name.
        /// </summary>
        public override ValidationResult Validate() =>
            string.IsNullOrWhiteSpace(Slug) ? ValidationResult.Error("a function slug is required") : ValidationResult.Success();
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
    {
        var env = ResolveEnv(s.Env);
        var client = CreateClient();
        // The slug must be resolved first because every later client call takes the function's Id,
        // not its slug.
        var fn = await client.ResolveFunctionAsync(s.Slug, env, ct);
        var deploy = await client.RedeployFunctionAsync(fn.Id, env, ct);

        if (JsonMode)
        {
            // The JSON form also carries buildStatus, which the markup line below leaves out.
            CliOutput.WriteJson(new { slug = s.Slug, deployId = deploy.Id, deployStatus = deploy.Status, buildStatus = deploy.BuildStatus });
            return ExitCodes.Success;
        }
        // Every server or user value goes through Markup.Escape so that brackets in it, as in a
        // slug like a[1], print literally instead of being read as Spectre markup tags.
        CliOutput.MarkupLine($"[green]✓[/] redeploy started for [bold]{Markup.Escape(s.Slug)}[/] — deploy [dim]{Markup.Escape(deploy.Id)}[/] ({Markup.Escape(deploy.Status)})");
        return ExitCodes.Success;
    }
}

public sealed class FunctionsRollbackCommand : PlatformCommand<FunctionsRollbackCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<SLUG>")]
        public string Slug { get; init; } = string.Empty;

        [CommandOption("--to <DEPLOY_ID>")]
        [Description("The deploy id to roll back to — must be archived. Find one with `velbetec fn deploys list`.")]
        public string DeployId { get; init; } = string.Empty;

        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        [CommandOption("-y|--yes")]
        [Description("Skip the confirmation prompt")]
        public bool Yes { get; init; }

        /// <summary>
        /// Checks run in order and stop at the first failure, so with both the slug and --to
        /// missing, only the slug error is reported.
        /// </summary>
        public override ValidationResult Validate()
        {
            if (string.IsNullOrWhiteSpace(Slug)) return ValidationResult.Error("a function slug is required");
            if (string.IsNullOrWhiteSpace(DeployId)) return ValidationResult.Error("--to <DEPLOY_ID> is required");
            return ValidationResult.Success();
        }
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
    {
        // Confirmation comes before the environment, client and lookup, so declining makes no
        // client call, and the exit code does not tell a declined rollback apart from a completed
        // one.
        if (!ConfirmOrAbort($"Roll back [bold]{Markup.Escape(s.Slug)}[/] to deploy [bold]{Markup.Escape(s.DeployId)}[/]?",
                "the rollback confirmation", "pass --yes to confirm the rollback without a prompt.", s.Yes))
            return ExitCodes.Success;

        var env = ResolveEnv(s.Env);
        var client = CreateClient();
        var fn = await client.ResolveFunctionAsync(s.Slug, env, ct);
        // The rollback target is the deploy id exactly as given, and the markup line below echoes
        // that id rather than deploy.Id from the response.
        var deploy = await client.RollbackFunctionAsync(fn.Id, env, s.DeployId, ct);

        if (JsonMode)
        {
            CliOutput.WriteJson(new { slug = s.Slug, deployId = deploy.Id, deployStatus = deploy.Status });
            return ExitCodes.Success;
        }
        CliOutput.MarkupLine($"[green]✓[/] rollback started for [bold]{Markup.Escape(s.Slug)}[/] → [dim]{Markup.Escape(s.DeployId)}[/] ({Markup.Escape(deploy.Status)})");
        return ExitCodes.Success;
    }
}

public sealed class FunctionsEnableCommand : PlatformCommand<FunctionsEnableCommand.Settings>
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
        // The status printed comes from the response, so it reports what the platform says after
        // the call rather than anything the command assumes.
        var result = await client.EnableFunctionAsync(fn.Id, env, ct);

        if (JsonMode)
        {
            CliOutput.WriteJson(new { slug = s.Slug, status = result.Status });
            return ExitCodes.Success;
        }
        CliOutput.MarkupLine($"[green]✓[/] enabled [bold]{Markup.Escape(s.Slug)}[/] ({Markup.Escape(result.Status)})");
        return ExitCodes.Success;
    }
}

public sealed class FunctionsDisableCommand : PlatformCommand<FunctionsDisableCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<SLUG>")]
        public string Slug { get; init; } = string.Empty;

        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        [CommandOption("-y|--yes")]
        [Description("Skip the confirmation prompt")]
        public bool Yes { get; init; }

        public override ValidationResult Validate() =>
            string.IsNullOrWhiteSpace(Slug) ? ValidationResult.Error("a function slug is required") : ValidationResult.Success();
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
    {
        // The message strings and the --yes flag are handed to ConfirmOrAbort, and when it returns
        // false the command stops before creating a client.
        if (!ConfirmOrAbort($"Disable [bold]{Markup.Escape(s.Slug)}[/]? It will stop serving traffic.",
                "the disable confirmation", "pass --yes to confirm without a prompt.", s.Yes))
            return ExitCodes.Success;

        var env = ResolveEnv(s.Env);
        var client = CreateClient();
        var fn = await client.ResolveFunctionAsync(s.Slug, env, ct);
        var result = await client.DisableFunctionAsync(fn.Id, env, ct);

        if (JsonMode)
        {
            CliOutput.WriteJson(new { slug = s.Slug, status = result.Status });
            return ExitCodes.Success;
        }
        CliOutput.MarkupLine($"[green]✓[/] disabled [bold]{Markup.Escape(s.Slug)}[/] ({Markup.Escape(result.Status)})");
        return ExitCodes.Success;
    }
}
