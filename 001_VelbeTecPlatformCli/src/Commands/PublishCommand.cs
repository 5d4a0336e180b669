/*
 * Publishes every function found under a solution to one environment as a single confirmed batch.
 * The run goes in order: locate the solution, discover local function manifests, fetch the slugs
 * already on the server, and build a plan that marks each function as deploy or update. A dry run
 * stops after printing the plan. Otherwise the user confirms, then the scheduler runs each action
 * through one shared DeployExecutor, sequentially or with up to `--parallel` at once. Each
 * function's failure is recorded rather than thrown, and a summary table or JSON document reports
 * them all. The exit code is nonzero when any function failed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Deploy;
using VelbeTec.Platform.Cli.Output;
using VelbeTec.Platform.Cli.Publish;
using VelbeTec.Platform.Cli.Scaffolding;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

public sealed class PublishCommand : PlatformCommand<PublishCommand.Settings>
{
    // Reported when any function's outcome says the session expired during the run.
    private const string SessionExpiredNote =
        "session expired — run `velbetec login`, then re-run publish for the functions left unpublished.";

    /// <summary>
    /// Every early return here exits with Success, including an empty solution, a dry run and a
    /// declined confirmation. Only failed functions produce a nonzero code.
    /// </summary>
    protected override async Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
    {
        // Reads Config and discards the value, so its getter runs before solution lookup and any
        // network call.
        _ = Config;

        var targetEnv = ResolveEnv(s.Env);
        var solution = ResolveSolution(s);

        // Discovery runs before any client is created, so an empty solution never contacts the
        // API.
        var local = FunctionDiscovery.Enumerate(solution.SolutionDirectory);
        if (local.Count == 0)
        {
            // A "no" result is not an error — there is just nothing to publish from here.
            if (JsonMode)
            {
                // JSON output keeps the same `plan` and `results` keys as a real run, with empty
                // arrays, so consumers can parse every case the same way.
                CliOutput.WriteJson(new
                {
                    solution = solution.Name,
                    plan = System.Array.Empty<object>(),
                    results = System.Array.Empty<object>(),
                });
                return ExitCodes.Success;
            }

            CliOutput.MarkupLine($"[yellow]no function manifests under {Markup.Escape(solution.SolutionDirectory)}[/] " +
                                $"[dim](a function is a directory with a {"platform.json"})[/]");
            return ExitCodes.Success;
        }

        var client = CreateClient(targetEnv);
        // A null list from the server is treated as empty, so no local slug counts as already
        // present.
        var existing = await client.ListFunctionsAsync(ct) ?? System.Array.Empty<PlatformFunctionDto>();
        // Slugs match with ordinal comparison, so they are compared exactly and case-sensitively.
        var existingSlugs = new HashSet<string>(existing.Select(static f => f.Slug), System.StringComparer.Ordinal);

        // The planner combines local manifests, the remote slugs and the `--only` filter. The two
        // counts below feed both the plan header and the confirmation prompt.
        var plan = PublishPlanner.Build(local, existingSlugs, s.Only);
        var deploys = plan.Count(static a => a.Kind == PublishActionKind.Deploy);
        var updates = plan.Count(static a => a.Kind == PublishActionKind.Update);

        // A dry run returns before confirmation and before any executor is built, so nothing is
        // uploaded.
        if (s.DryRun)
        {
            if (JsonMode)
            {
                CliOutput.WriteJson(new
                {
                    solution = solution.Name,
                    env = targetEnv,
                    dryRun = true,
                    plan = plan.Select(PlanItem).ToArray(),
                });
                return ExitCodes.Success;
            }

            RenderPlan(solution.Name, targetEnv, plan, deploys, updates);
            CliOutput.BlankLine();
            CliOutput.MarkupLine("[dim]--dry-run: plan printed, nothing uploaded.[/]");
            return ExitCodes.Success;
        }

        if (!JsonMode)
        {
            // In human mode the plan is shown before the prompt, so the user can review what they
            // are confirming.
            RenderPlan(solution.Name, targetEnv, plan, deploys, updates);
        }

        // Declining is not an error: the command exits with Success and has uploaded nothing.
        if (!Confirm(deploys, updates, s.Yes))
        {
            return ExitCodes.Success;
        }

        var results = await ExecuteAsync(s, plan, targetEnv, ct);
        // Only results that carry an outcome can flag an expired session. Functions whose step
        // threw have a null Outcome and never set this flag.
        var sessionExpired = results.Any(static r => r.Outcome?.SessionExpired == true);

        if (JsonMode)
        {
            CliOutput.WriteJson(new
            {
                solution = solution.Name,
                env = targetEnv,
                plan = plan.Select(PlanItem).ToArray(),
                results = results.Select(static r => new
                {
                    slug = r.Action.Function.Slug,
                    action = Label(r.Action.Kind),
                    status = r.Status,
                    deploymentId = r.Outcome?.DeploymentId,
                    error = r.Error,
                }).ToArray(),
                sessionExpired = sessionExpired ? SessionExpiredNote : null,
            });
            // One failure is enough for Generic, even when the other functions published. For
            // example, 4 successes and 1 failure give exit Generic.
            return results.Any(static r => !r.Succeeded) ? ExitCodes.Generic : ExitCodes.Success;
        }

        RenderSummary(results);
        if (sessionExpired)
        {
            CliOutput.MarkupLine($"[red]{Markup.Escape(SessionExpiredNote)}[/]");
        }
        return results.Any(static r => !r.Succeeded) ? ExitCodes.Generic : ExitCodes.Success;
    }

    /// <summary>
    /// An explicit solution path is used as given, and its directory becomes the search root for
    /// discovery. Otherwise the code walks up from the full `--src` path and raises
    /// `solution_not_found` with exit code 1 when nothing is found.
    /// </summary>
    private SolutionLocation ResolveSolution(Settings s) =>
        s.SolutionPath is not null
        ? new SolutionLocation(Path.GetFullPath(s.SolutionPath), Path.GetDirectoryName(Path.GetFullPath(s.SolutionPath))!)
        : SolutionLocator.Find(Path.GetFullPath(s.Source))
          ?? throw new CliError(
              "`publish` has to run inside a solution",
              $"no .sln or .slnx file walking up from {Path.GetFullPath(s.Source)}.",
              "pass --solution-path <file.sln|file.slnx>, or run it from a directory inside the solution. " +
              "To deploy a single function without a solution, use `velbetec fn deploy`.",
              code: "solution_not_found",
              exitCode: 1);

    private bool Confirm(int deploys, int updates, bool yes) =>
        ConfirmOrAbort(
            $"Proceed with {deploys} deploy / {updates} update?",
            what: "the publish confirmation",
            instead: "re-run with --yes once you have reviewed the plan (`--dry-run` prints it).",
            yes);

    /// <summary>
    /// One DeployExecutor is shared by all actions. Validate keeps Parallel at 1 or more, so
    /// `sequential` is true exactly when Parallel is 1.
    /// </summary>
    private Task<IReadOnlyList<PublishRunResult>> ExecuteAsync(
        Settings s, IReadOnlyList<PublishAction> plan, string targetEnv, CancellationToken ct)
    {
        var executor = new DeployExecutor(Config);
        var sequential = s.Parallel <= 1;

        return PublishScheduler.RunAsync(plan, s.Parallel,
            (action, index) => RunOneAsync(executor, s, action, index, plan.Count, targetEnv, sequential, ct), ct);
    }

    /// <summary>
    /// Runs one plan action and always returns a result: success, a failed outcome, or a caught
    /// exception recorded as the error.
    /// </summary>
    private async Task<PublishRunResult> RunOneAsync(
        DeployExecutor executor, Settings s, PublishAction action, int index, int total,
        string targetEnv, bool sequential, CancellationToken ct)
    {
        var fn = action.Function;
        // The index is zero-based, so index 2 of 5 shows as "[3/5]".
        var counter = $"[{index + 1}/{total}]";

        if (!JsonMode)
        {
            CliOutput.MarkupLine(
                $"[dim]{Markup.Escape(counter)}[/] {Label(action.Kind)} [bold]{Markup.Escape(fn.Slug)}[/] " +
                $"[dim]({Markup.Escape(fn.Kind)}, {Markup.Escape(fn.Language)})[/]");
        }

        // JSON mode stays silent. A sequential run gets a spinner with no prefix. A parallel run
        // has no spinner, and each line is prefixed with the counter so interleaved output can be
        // traced to its function.
        var progress = JsonMode
            ? SilentDeployProgress.Instance
            : (IDeployProgress)new ConsoleDeployProgress(spinner: sequential, prefix: sequential ? null : counter);

        var request = new DeployRequest(
            Slug: fn.Slug,
            Kind: fn.Kind,
            Source: fn.Directory,
            Language: fn.Language,
            Env: targetEnv,
            Tag: s.Tag,
            PollTimeoutSeconds: s.PollTimeoutSeconds);

        try
        {
            var outcome = await executor.ExecuteAsync(request, progress, ct);
            // The error text is null on success. On failure it is the outcome's Message, falling
            // back to its Status.
            return new PublishRunResult(action, outcome, outcome.Succeeded ? null : outcome.Message ?? outcome.Status);
        }
        catch (System.Exception ex)
        {
            // A thrown step is this function's failure, not the run's: record it and let the remaining
            // functions go ahead and be reported on independently.
            var error = CliErrors.FromException(ex, Config.ResolvedApiUrl);
            if (!JsonMode)
            {
                CliOutput.MarkupLine($"[dim]{Markup.Escape(counter)}[/] [red]✗[/] {Markup.Escape(fn.Slug)}: {Markup.Escape(error.Summary)}");
            }

            // Outcome is left null here, so the summary shows "-" for the deployment and the error
            // summary as the result.
            return new PublishRunResult(action, null, error.Summary);
        }
    }

    /// <summary>
    /// The project column is the last segment of the function's directory path.
    /// </summary>
    private static object PlanItem(PublishAction action) => new
    {
        project = Path.GetFileName(action.Function.Directory),
        slug = action.Function.Slug,
        kind = action.Function.Kind,
        language = action.Function.Language,
        action = Label(action.Kind),
    };

    /// <summary>
    /// Any kind other than Deploy is labelled "update".
    /// </summary>
    private static string Label(PublishActionKind kind) => kind == PublishActionKind.Deploy ? "deploy" : "update";

    private static void RenderPlan(string solutionName, string env, IReadOnlyList<PublishAction> plan, int deploys, int updates)
    {
        CliOutput.MarkupLine($"[bold]publish plan[/] [dim]{Markup.Escape(solutionName)} → {Markup.Escape(env)}[/] " +
                            $"— {deploys} deploy, {updates} update");

        var table = new Table().AddColumn("project").AddColumn("slug").AddColumn("kind").AddColumn("action");
        foreach (var action in plan)
        {
            // Values that come from manifests are escaped because Spectre treats square brackets
            // as markup.
            table.AddRow(
                Markup.Escape(Path.GetFileName(action.Function.Directory)),
                Markup.Escape(action.Function.Slug),
                Markup.Escape(action.Function.Kind),
                action.Kind == PublishActionKind.Deploy ? "[green]deploy[/]" : "[yellow]update[/]");
        }
        CliOutput.Render(table);
    }

    private static void RenderSummary(IReadOnlyList<PublishRunResult> results)
    {
        CliOutput.BlankLine();
        CliOutput.MarkupLine("[bold]publish summary[/]");

        var table = new Table().AddColumn("slug").AddColumn("action").AddColumn("result").AddColumn("deployment");
        foreach (var r in results)
        {
            table.AddRow(
                Markup.Escape(r.Action.Function.Slug),
                Label(r.Action.Kind),
                r.Succeeded ? $"[green]✓ {Markup.Escape(r.Outcome!.Status)}[/]" : $"[red]✗ {Markup.Escape(r.Error ?? "failed")}[/]",
                Markup.Escape(r.Outcome?.DeploymentId ?? "-"));
        }
        CliOutput.Render(table);

        // The failure count decides between the success line and the retry hint. The hint points
        // at `--only` so a rerun can cover just the failed slugs.
        var failed = results.Count(static r => !r.Succeeded);
        CliOutput.BlankLine();
        if (failed == 0)
        {
            CliOutput.MarkupLine($"[green]published {results.Count} function(s).[/]");
        }
        else
        {
            CliOutput.MarkupLine($"[red]{failed} of {results.Count} failed.[/] " +
                                "[dim]retry just those with `velbetec publish --only <slug>`.[/]");
        }
    }

    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--solution-path <FILE>")]
        [Description("Publish the functions under this .sln / .slnx instead of walking up from --src.")]
        public string? SolutionPath { get; init; }

        [CommandOption("--env <ENV>")]
        [Description("Target env: dev | prod. Defaults to the logged-in session's env. Applies to every function.")]
        public string? Env { get; init; }

        [CommandOption("--src <PATH>")]
        [Description("Where to start looking for the solution. Default: current directory.")]
        public string Source { get; init; } = ".";

        [CommandOption("--only <SLUG>")]
        [Description("Publish only this function. Repeatable: --only arena --only lobby.")]
        public string[] Only { get; init; } = System.Array.Empty<string>();

        [CommandOption("--tag <TAG>")]
        [Description("Deploy every function in the plan under this version tag instead of the untagged latest.")]
        public string? Tag { get; init; }

        /// <summary>
        /// This budget applies to each function's DeployRequest, not to the whole run.
        /// </summary>
        [CommandOption("--poll-timeout <SECONDS>")]
        [Description("Per-function polling budget in seconds. Default: 1200 (20 minutes).")]
        public int PollTimeoutSeconds { get; init; } = 1200;

        [CommandOption("--parallel <N>")]
        [Description("Publish up to N functions at once. Default: 1 (sequential, with live phase lines).")]
        public int Parallel { get; init; } = 1;

        [CommandOption("--dry-run")]
        [Description("Print the plan (project, slug, kind, action) and exit without uploading anything.")]
        public bool DryRun { get; init; }

        [CommandOption("-y|--yes")]
        [Description("Skip the confirmation prompt. Required under --json or when stdin is not a terminal.")]
        public bool Yes { get; init; }

        /// <summary>
        /// The solution file checks run only when `--solution-path` is given, and a blank tag skips
        /// the shape check.
        /// </summary>
        public override ValidationResult Validate()
        {
            if (Parallel < 1)
            {
                return ValidationResult.Error("--parallel must be at least 1");
            }

            if (SolutionPath is not null && !File.Exists(SolutionPath))
            {
                return ValidationResult.Error($"solution file not found: {SolutionPath}");
            }

            if (SolutionPath is not null && !SolutionLocator.IsSolutionFile(SolutionPath))
            {
                return ValidationResult.Error($"--solution-path must point at a .sln or .slnx file: {SolutionPath}");
            }

            if (!string.IsNullOrWhiteSpace(Tag))
            {
                // Tag shape rules are shared with the single-function deploy command, so both
                // accept the same tags.
                var shapeError = FunctionsDeployCommand.Settings.ValidateTagShape(Tag);
                if (shapeError is not null)
                {
                    return ValidationResult.Error($"--tag '{Tag}' {shapeError}");
                }
            }

            return ValidationResult.Success();
        }
    }
}
