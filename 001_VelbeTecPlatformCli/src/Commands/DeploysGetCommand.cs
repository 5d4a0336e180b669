/*
 * Fetches one deployment by id in the resolved env and prints it, either as one snake_case JSON
 * object or as aligned, labelled markup lines. A null result from the client is turned into a
 * CliError with code deployment_not_found. The app's exception handler then prints that error and
 * supplies the exit code. Settings.Validate rejects a blank id before RunAsync is entered.
 */
using System.ComponentModel;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

public sealed class DeploysGetCommand : PlatformCommand<DeploysGetCommand.Settings>
{
    protected override async Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
    {
        // A null --env falls back to ResolveEnv's default. The client is then created for that
        // env.
        var env = ResolveEnv(s.Env);

        // The client returns null when no deployment matches, and the throw turns that into a
        // user-facing error. Because of this, deployment is non-null everywhere below.
        var deployment = await CreateClient(env).GetDeploymentAsync(s.DeploymentId, ct)
            ?? throw new CliError(
                $"no deployment '{s.DeploymentId}' in this project",
                hint: "this id doesn't match a `fn deploy`/`--detach` deployment — if it came from " +
                      "`fn redeploy` or `fn rollback`, look it up with `velbetec fn deploys list` instead.",
                code: "deployment_not_found");

        // JSON mode writes every field, nulls included, and returns before any colour or line
        // formatting.
        if (JsonMode)
        {
            CliOutput.WriteJson(new
            {
                id = deployment.Id, project_id = deployment.ProjectId, slug = deployment.Slug,
                kind = deployment.Kind, phase = deployment.Phase, message = deployment.Message,
                runtime_url = deployment.RuntimeUrl, public_url = deployment.PublicUrl,
                image_tag = deployment.ImageTag, started_at = deployment.StartedAt,
                updated_at = deployment.UpdatedAt,
            });
            return CliExit.Success;
        }

        // The colour is chosen only for text output. Any phase not listed here, including an
        // unknown one, renders grey.
        var colour = deployment.Phase switch
        {
            "deployed" => "green",
            "failed" => "red",
            "building" or "deploying" or "uploading" => "yellow",
            _ => "grey",
        };
        // Server-supplied values go through Markup.Escape so that brackets in them are not read as
        // markup tags. The colour is inserted unescaped because it only ever comes from the switch
        // above.
        CliOutput.MarkupLine($"[dim]deployment:[/] [bold]{Markup.Escape(deployment.Id)}[/]");
        CliOutput.MarkupLine($"[dim]slug:[/]       {Markup.Escape(deployment.Slug)} ({Markup.Escape(deployment.Kind)})");
        CliOutput.MarkupLine($"[dim]phase:[/]      [{colour}]{Markup.Escape(deployment.Phase)}[/]");
        // Optional lines are skipped when the value is null, empty or whitespace, so the block can
        // be shorter than the JSON output.
        if (!string.IsNullOrWhiteSpace(deployment.Message))
        {
            CliOutput.MarkupLine($"[dim]message:[/]    {Markup.Escape(deployment.Message)}");
        }
        CliOutput.MarkupLine($"[dim]started:[/]    {deployment.StartedAt:u}");
        // Elapsed time is UpdatedAt minus StartedAt, rounded with F0. For example, a gap of 90.6
        // seconds prints "after 91s".
        CliOutput.MarkupLine($"[dim]updated:[/]    {deployment.UpdatedAt:u} [grey](after {(deployment.UpdatedAt - deployment.StartedAt).TotalSeconds:F0}s)[/]");
        if (!string.IsNullOrWhiteSpace(deployment.ImageTag))
        {
            CliOutput.MarkupLine($"[dim]image:[/]      {Markup.Escape(deployment.ImageTag)}");
        }
        if (!string.IsNullOrWhiteSpace(deployment.PublicUrl))
        {
            CliOutput.MarkupLine($"[dim]public:[/]     {Markup.Escape(deployment.PublicUrl)}");
        }
        return CliExit.Success;
    }

    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--env <ENV>")]
        [Description("Target env: dev | prod. Defaults to the logged-in session's env.")]
        public string? Env { get; init; }

        [CommandArgument(0, "<DEPLOYMENT_ID>")]
        [Description("The deployment id `fn deploy` printed (or the one `--detach` returned).")]
        public string DeploymentId { get; init; } = string.Empty;

        /// <summary>
        /// Runs after argument binding and before RunAsync. An id made only of whitespace also
        /// fails, so the client is never called with a blank id.
        /// </summary>
        public override Spectre.Console.ValidationResult Validate()
        {
            return string.IsNullOrWhiteSpace(DeploymentId)
                ? Spectre.Console.ValidationResult.Error("a deployment id is required")
                : Spectre.Console.ValidationResult.Success();
        }
    }
}
