/*
 * Defines four Spectre.Console.Cli commands for platform functions: declaring a function's
 * metadata, deleting a function, deploying a source bundle, and reading a function's logs. Each
 * command pairs a nested Settings class with a RunAsync. Settings.Validate rejects bad flags and
 * flag combinations before RunAsync runs. RunAsync resolves the target env, calls the platform
 * through a client or the deploy executor, and prints either Spectre markup or, in JSON mode, one
 * JSON payload. Deploy passes a DeployRequest to DeployExecutor, or to DeployBundler for a dry run
 * that uploads nothing. Internal static helpers hold the slug, tag, timestamp and log-tail parsing
 * rules that the commands call.
 */
using System.ComponentModel;
using Spectre.Console;
using Spectre.Console.Cli;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Configuration;
using VelbeTec.Platform.Cli.Deploy;
using VelbeTec.Platform.Cli.Output;
using VelbeTec.Platform.Cli.Publish;
using VelbeTec.Platform.Application.Functions;

namespace VelbeTec.Platform.Cli.Commands;

/// <summary>Declare a function's metadata without uploading code (no bundle, no build).</summary>
public sealed class FunctionsDeclareCommand : PlatformCommand<FunctionsDeclareCommand.Settings>
{
    /// <summary>
    /// Flags for declare; Kind defaults to cloud_function, so a bare declaration must still pass
    /// --runtime or Validate refuses it.
    /// </summary>
    public sealed class Settings : GlobalSettings
    {
        /// <summary>
        /// Positional here, unlike deploy and delete, which take the slug through --slug.
        /// </summary>
        [CommandArgument(0, "<SLUG>")]
        public string Slug { get; init; } = string.Empty;

        /// <summary>
        /// Null means the slug is sent as the display name (see the s.Name ?? s.Slug argument in
        /// RunAsync).
        /// </summary>
        [CommandOption("--name <NAME>")]
        [Description("Display name. Defaults to the slug.")]
        public string? Name { get; init; }

        /// <summary>
        /// cloud_function (default) | game_server. A game_server declared
        /// here carries no artifact and is immediately roomEligible: its
        /// scoped sk_* server can rooms/upsert into it at once and
        /// players' :find resolves end to end. Where a game_server RUNS
        /// is --run, a second axis this flag does not answer.
        /// </summary>
        [CommandOption("--kind <KIND>")]
        [Description("cloud_function (default) | game_server. A game_server declared here carries no artifact and is immediately room-eligible: a sk_* server can rooms/upsert into it and players' :find resolves. Where it runs is --run.")]
        public string Kind { get; init; } = "cloud_function";

        /// <summary>
        /// game_server only: WHERE it runs. Stored on the record, never
        /// inferred. Omitted -> studio-external.
        /// </summary>
        [CommandOption("--run <RUN>")]
        [Description("game_server only -- where the server runs, stored on it and never inferred: studio-external (default; the studio runs it and it dials in) | platform-pooled (a VelbeTec machine pool runs it; only such a server takes a pool) | cloud-run (deployed with `velbetec functions deploy`). A deploy of a server not declared cloud-run is refused 409 executor_run_conflict.")]
        public string? Run { get; init; }

        /// <summary>
        /// Required for a cloud_function and meaningless for a
        /// game_server, where it is ignored with a warning.
        /// </summary>
        [CommandOption("--runtime <RUNTIME>")]
        [Description("cloud_function only, and required there: dotnet10 | nodejs22 | python312 | go122. Ignored, with a warning, on a game_server: what it runs on comes from how it is hosted, and a later Cloud Run deploy records its own.")]
        public string? Runtime { get; init; }

        /// <summary>
        /// game_server only. How the platform starts it on a
        /// platform-provisioned machine pool: multi-room runs the one
        /// long-lived process that holds every room; process-per-room has
        /// the platform start one instance per requested room, with that
        /// room's attributes in the environment. Refused 422
        /// invalid_manifest on a cloud_function.
        /// </summary>
        [CommandOption("--hosting-mode <MODE>")]
        [Description("game_server only. multi-room (default): one long-lived process started at machine boot holds many rooms and answers room_create. process-per-room: on a platform-provisioned machine pool the platform's launcher starts one process per requested room, carrying that room's attributes -- what an Unreal dedicated server needs. Refused 422 invalid_manifest on a cloud_function.")]
        public string? HostingMode { get; init; }

        /// <summary>
        /// Passed to the platform as is; nothing here checks or trims it.
        /// </summary>
        [CommandOption("--description <TEXT>")]
        public string? Description { get; init; }

        /// <summary>
        /// Names (not values) of secrets the function runtime must be
        /// granted access to before its handler runs. Values are
        /// set/rotated separately via `velbetec secrets set`, keyed by
        /// this same slug, so a value can be pushed/rotated without
        /// re-declaring. Repeatable.
        /// </summary>
        [CommandOption("--secret <NAME>")]
        [Description("Secret name this function declares needing (values are set separately via `velbetec secrets set`). Repeatable. A reserved name is refused 422 invalid_manifest.")]
        public string[]? Secrets { get; init; }

        /// <summary>
        /// KEY=VALUE env vars. Split on the FIRST '=' so a value may itself
        /// contain '='.
        /// </summary>
        [CommandOption("--env-var <KEY=VALUE>")]
        [Description("Env var to declare. Repeatable. A reserved or blank name is refused 422 invalid_manifest.")]
        public string[]? EnvVars { get; init; }

        /// <summary>
        /// Null leaves the choice to ResolveEnv.
        /// </summary>
        [CommandOption("--env <ENV>")]
        [Description("Target env: dev | prod. Defaults to the logged-in session's env.")]
        public string? Env { get; init; }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins. A missing slug is therefore
        /// reported before a bad --kind, and an unknown --hosting-mode value before the kind
        /// mismatch.
        /// </summary>
        public override ValidationResult Validate()
        {
            if (string.IsNullOrWhiteSpace(Slug))
            {
                return ValidationResult.Error("a function slug is required");
            }
            // Exact, case-sensitive match, so "Game_Server" is refused.
            if (Kind is not ("cloud_function" or "game_server"))
            {
                return ValidationResult.Error("--kind must be one of: cloud_function, game_server");
            }
            // A null HostingMode means the flag was not passed and skips both hosting-mode checks;
            // the platform's default (multi-room, per the flag text) then applies.
            if (HostingMode is not null && HostingMode is not ("multi-room" or "process-per-room"))
            {
                return ValidationResult.Error("--hosting-mode must be one of: multi-room, process-per-room");
            }
            // process-per-room on a cloud_function is refused server-side too,
            // but the CLI names the mistake before a round trip.
            if (HostingMode is not null && Kind != "game_server")
            {
                return ValidationResult.Error("--hosting-mode applies to --kind game_server only");
            }
            // Same pattern as --hosting-mode: the value is checked first, then its kind.
            if (Run is not null && Run is not ("studio-external" or "platform-pooled" or "cloud-run"))
            {
                return ValidationResult.Error("--run must be one of: studio-external, platform-pooled, cloud-run");
            }
            // --run names where a game_server runs; on a function the flag
            // would be silently dropped.
            if (Run is not null && Kind != "game_server")
            {
                return ValidationResult.Error("--run applies to --kind game_server only");
            }
            // A cloud_function has no sensible default runtime.
            if (Kind == "cloud_function" && string.IsNullOrWhiteSpace(Runtime))
            {
                return ValidationResult.Error("--runtime is required for a cloud_function: dotnet10 | nodejs22 | python312 | go122");
            }
            // Only the presence of '=' is checked. "=x" passes with an empty key and is left for
            // the platform's blank-name refusal, and "A=" passes with an empty value.
            if (EnvVars is { Length: > 0 } && EnvVars.Any(e => !e.Contains('=')))
            {
                return ValidationResult.Error("--env-var must be KEY=VALUE");
            }
            return ValidationResult.Success();
        }
    }

    /// <summary>
    /// Validation has already passed, so Kind is one of the two known values and every env var
    /// holds at least one '='.
    /// </summary>
    protected override async Task<int> RunAsync(
        CommandContext context, Settings s, CancellationToken ct)
    {
        // ResolveEnv turns the --env flag, or the session's env when it is absent, into the env
        // passed to the declare call below.
        var env = ResolveEnv(s.Env);
        // The client is built with no env here; the env travels as an argument to
        // DeclareFunctionAsync.
        var client = CreateClient(null);

        // Split with a count of 2 cuts at the first '=' only: "URL=a=b" gives key "URL" and value
        // "a=b". ToDictionary throws ArgumentException on a repeated key, so a duplicated
        // --env-var stops the command before any request is sent.
        Dictionary<string, string>? envVars = s.EnvVars is { Length: > 0 }
            ? s.EnvVars.Select(e => e.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
            : null;

        // A game_server takes no runtime: one given is dropped with a warning.
        bool kindIgnoresRuntime = s.Kind == "game_server";
        // Only a game_server with a non-blank --runtime warns; the runtime is then passed as null
        // below either way.
        if (kindIgnoresRuntime && !string.IsNullOrWhiteSpace(s.Runtime))
        {
            CliOutput.MarkupLine($"[yellow]--runtime {Markup.Escape(s.Runtime)} ignored: a game_server takes no runtime.[/]");
        }

        // --run says where a game_server runs and is stored on the record.
        var fn = await client.DeclareFunctionAsync(
            s.Name ?? s.Slug, s.Slug, s.Kind,
            kindIgnoresRuntime ? null : s.Runtime, s.Description,
            s.Secrets, envVars, env, ct,
            hostingMode: s.HostingMode,
            executorRun: s.Run);
        // JSON mode writes one object with the server-returned fields only, so a missing field
        // comes out as null rather than the fallbacks used in the text output.
        if (JsonMode)
        {
            CliOutput.WriteJson(new { id = fn.Id, slug = fn.Slug, kind = fn.Kind, deployStatus = fn.DeployStatus });
        }
        else
        {
            // Each value falls back to what the user passed when the response leaves it null; a
            // null deploy status prints as "pending".
            CliOutput.MarkupLine(
                $"[green]✓[/] declared [bold]{Markup.Escape(fn.Slug ?? s.Slug)}[/] " +
                $"({Markup.Escape(fn.Kind ?? s.Kind)}, {Markup.Escape(fn.DeployStatus ?? "pending")}) — id {Markup.Escape(fn.Id)}");
            // Branches on the kind the platform returned, not the flag, so the next-step hints
            // follow what was actually stored.
            if (fn.Kind == "game_server")
            {
                // The hints are chosen by the --run flag value. A null value, meaning
                // studio-external by default, takes the fallback arm.
                foreach (var step in GameServerNextSteps(s.Run, fn.Slug ?? s.Slug))
                {
                    CliOutput.MarkupLine($"[grey]{Markup.Escape(step)}[/]");
                }
            }
        }

        // Reaching this line means the declare call returned a record. Everything above only
        // chooses how to print it, so the exit code is always success here.
        return ExitCodes.Success;
    }

    /// <summary>
    /// What to do now, per --run - because "declared" is not "playable".
    /// A fresh declaration is immediately roomEligible, so a server can
    /// register a room on it at once and its players' :find resolves;
    /// nothing else about where it goes is implied.
    /// </summary>
    internal static IReadOnlyList<string> GameServerNextSteps(string? run, string slug)
    {
        // A list per placement. Both null and "studio-external" fall to the discard arm, which
        // also reminds the user that --run picks the other two placements. Only the
        // platform-pooled arm mentions a machine pool, and only the cloud-run arm points at
        // functions deploy.
        return run switch
        {
            "platform-pooled" =>
            [
                "No artifact uploaded — it is already room-eligible. Next:",
                $"  1. velbetec rooms config set {slug} ...          room capacity, TTLs, max rooms",
                $"  2. velbetec image push --slug {slug} ...         build and push the server image",
                "  3. create the machine pool in the admin console",
            ],
            "cloud-run" =>
            [
                "No artifact uploaded — it is already room-eligible. Next:",
                $"  1. velbetec functions deploy --slug {slug} ...   build and run it on Cloud Run (C# only)",
            ],
            _ =>
            [
                "No artifact uploaded — it is already room-eligible. The studio runs it; next:",
                $"  1. velbetec rooms config set {slug} ...          room capacity, TTLs, max rooms",
                "  To run it on a platform machine pool or on Cloud Run instead, declare it with --run.",
            ],
        };
    }
}

/// <summary>Tear down a Cloud Function's Cloud Run service and its platform record.</summary>
public sealed class FunctionsDeleteCommand : PlatformCommand<FunctionsDeleteCommand.Settings>
{
    /// <summary>
    /// Flags for delete; --yes bypasses the prompt in ConfirmOrAbort.
    /// </summary>
    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--slug <SLUG>")]
        [Description("Slug of the function to tear down")]
        public string Slug { get; init; } = string.Empty;

        [CommandOption("--env <ENV>")]
        [Description("Target env: dev | prod. Defaults to the logged-in session's env.")]
        public string? Env { get; init; }

        [CommandOption("-y|--yes")]
        [Description("Skip the confirmation prompt")]
        public bool Yes { get; init; }

        /// <summary>
        /// Only the slug is checked locally; whether it exists is learned from the delete call.
        /// </summary>
        public override ValidationResult Validate()
        {
            if (string.IsNullOrWhiteSpace(Slug))
            {
                return ValidationResult.Error("--slug is required");
            }
            return ValidationResult.Success();
        }
    }

    protected override async Task<int> RunAsync(
        CommandContext context, Settings s, CancellationToken ct)
    {
        // A declined prompt returns before the env is resolved or any client is built, so nothing
        // is sent to the platform.
        if (!ConfirmOrAbort(
            $"Delete function [bold]{Markup.Escape(s.Slug)}[/]? This removes the Cloud Run service and the platform record.",
            "the delete confirmation",
            "pass --yes to confirm the teardown without a prompt.",
            s.Yes))
        {
            // Declining counts as success, not as an error exit.
            return ExitCodes.Success;
        }

        var env = ResolveEnv(s.Env);
        // Unlike declare and logs, the client here is created with the resolved env, and
        // DeleteFunctionAsync takes only the slug.
        var client = CreateClient(env);
        var deleted = await client.DeleteFunctionAsync(s.Slug, ct);
        // A false result is turned into a CliError with code function_not_found and a hint to run
        // the list command, instead of a silent success.
        if (!deleted)
        {
            throw new CliError(
                $"no function with slug '{s.Slug}' in this project",
                null,
                "list what exists with `velbetec functions list`.",
                code: "function_not_found");
        }

        // Reached only after a true result, so the JSON payload's deleted flag is a constant.
        if (JsonMode)
        {
            CliOutput.WriteJson(new { deleted = true, slug = s.Slug });
        }
        else
        {
            CliOutput.MarkupLine($"[green]✓[/] deleted [bold]{Markup.Escape(s.Slug)}[/]");
        }
        return ExitCodes.Success;
    }
}

/// <summary>Deploy a function URL — upload bundle, poll CloudBuild.</summary>
public sealed class FunctionsDeployCommand : PlatformCommand<FunctionsDeployCommand.Settings>
{
    /// <summary>
    /// Flags for deploy. Kind has no default and must be given explicitly; Source defaults to the
    /// current directory.
    /// </summary>
    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--slug <SLUG>")]
        [Description("URL-safe slug. Used as the function name on the platform.")]
        public string Slug { get; init; } = string.Empty;

        [CommandOption("--kind <KIND>")]
        [Description("game_server | cloud_function")]
        public string Kind { get; init; } = string.Empty;

        [CommandOption("--language <LANG>")]
        [Description("csharp / node / python / go. Auto-detected from --src file extension when omitted.")]
        public string? Language { get; init; }

        [CommandOption("--src <PATH>")]
        [Description("Handler source — either a single .cs file or a directory containing one. Default: current directory. Everything under the directory is uploaded and compiled. For C#, a ProjectReference pointing outside this directory is resolved and its sources copied into the bundle too, so shared projects travel with the function; a reference to a VelbeTec.Platform.Sdk* project is not copied but becomes the matching VelbeTec.Sdk* package reference. A VelbeTec.Sdk* PackageReference deploys at the version you pinned; with no VelbeTec.Sdk pin the platform uses the manifest's sdk_version, else its own SDK version.")]
        public string Source { get; init; } = ".";

        /// <summary>
        /// Passed through to DeployRequest and reused in the timeout message; it is not
        /// range-checked, so zero or a negative number is accepted here.
        /// </summary>
        [CommandOption("--poll-timeout <SECONDS>")]
        [Description("Give up polling after this many seconds. Default: 1200 (20 minutes).")]
        public int PollTimeoutSeconds { get; init; } = 1200;

        [CommandOption("--env <ENV>")]
        [Description("Target env: dev | prod. Defaults to the logged-in session's env.")]
        public string? Env { get; init; }

        [CommandOption("--tag <TAG>")]
        [Description("Deploy this build under a named version tag (Cloud Run traffic tag, ADR-028) instead of the untagged latest. The tag gets its own addressable Cloud Run URL with --no-traffic — the untagged latest keeps serving 100% of default traffic. Re-deploying the same tag re-points it (last write wins); different tags never supersede each other. Invoke a tagged version by sending 'X-Velbetec-Function-Version: <tag>' on the /fn/{slug} call. 3-22 lowercase letters, digits and dashes, starting with a letter — e.g. 'ver2' or 'v2-canary'. 'v1' is one char too short to be a legal tag.")]
        public string? Tag { get; init; }

        [CommandOption("--dry-run")]
        [Description("Stage and validate the bundle -- including the C# NuGet dependency check -- without uploading it. Prints the bundle stats, vendored shared projects, and (for csharp) the aggregated package list that would be restored in the build, then exits.")]
        public bool DryRun { get; init; }

        [CommandOption("--detach")]
        [Description("Upload the bundle and exit as soon as the platform accepts it, without waiting for the build. Prints the deployment id; check it later with `velbetec fn deploys get <id>`. Exit code is 0 for an accepted upload — it says nothing about whether the build then succeeded.")]
        public bool Detach { get; init; }

        /// <summary>
        /// Ordered so that cheap string checks on the slug and kind run before the file-system
        /// check on --src.
        /// </summary>
        public override ValidationResult Validate()
        {
            if (string.IsNullOrWhiteSpace(Slug))
            {
                return ValidationResult.Error("--slug is required");
            }
            // Checked before anything touches an endpoint, path, or header.
            if (ValidateSlugShape(Slug) is { } shapeProblem)
            {
                return ValidationResult.Error($"--slug '{Slug}' {shapeProblem}");
            }
            // Exact match against the two kinds; the empty default fails here when --kind is
            // omitted.
            if (Kind is not ("game_server" or "cloud_function"))
            {
                return ValidationResult.Error("--kind must be game_server or cloud_function");
            }
            // A relative --src is resolved against the process's current directory, the same base
            // Path.GetFullPath uses in RunAsync.
            if (!Directory.Exists(Source) && !File.Exists(Source))
            {
                return ValidationResult.Error($"source not found: {Source}");
            }
            // The tag must be addressable as `X-Velbetec-Function-Version: <tag>`.
            if (!string.IsNullOrWhiteSpace(Tag) && ValidateTagShape(Tag) is { } problem)
            {
                return ValidationResult.Error($"--tag '{Tag}' {problem}");
            }
            // Refused because a dry run returns before the executor runs, so --detach would have
            // nothing to act on.
            if (Detach && DryRun)
            {
                return ValidationResult.Error("--detach and --dry-run cannot be combined: a dry run never uploads.");
            }
            return ValidationResult.Success();
        }

        /// <summary>
        /// DeployTagRules.Check returns null for a valid tag or a problem description otherwise;
        /// Validate relies on that null/non-null contract.
        /// </summary>
        internal static string? ValidateTagShape(string tag) => DeployTagRules.Check(tag);

        // The slug vocabulary the platform accepts, checked here so a bad slug is
        // refused before the upload rather than after it.
        internal static string? ValidateSlugShape(string slug) => SlugShape.Check(slug);
    }

    protected override async Task<int> RunAsync(
        CommandContext context, Settings s, CancellationToken ct)
    {
        // Captured once: the same config builds the executor, shapes the JSON payload and forms
        // the invoke URL printed on success.
        var cfg = Config;
        // The language is resolved here, before anything is printed, so the header shows the
        // language actually used whether it was passed or inferred from --src.
        var request = new DeployRequest(
            Slug: s.Slug,
            Kind: s.Kind,
            Source: s.Source,
            Language: DeployBundler.ResolveLanguage(s.Language, s.Source),
            Env: ResolveEnv(s.Env),
            Tag: s.Tag,
            PollTimeoutSeconds: s.PollTimeoutSeconds,
            Detach: s.Detach);

        CliOutput.MarkupLine($"[dim]slug:[/]     {Markup.Escape(request.Slug)} ({Markup.Escape(request.Kind)})");
        // "(inferred)" is keyed on the raw flag being empty, not on what ResolveLanguage returned.
        CliOutput.MarkupLine($"[dim]language:[/] {Markup.Escape(request.Language)}" +
            (string.IsNullOrEmpty(s.Language) ? " [grey](inferred)[/]" : ""));
        CliOutput.MarkupLine($"[dim]source:[/]   {Markup.Escape(Path.GetFullPath(request.Source))}");
        // Shown only for a tagged deploy, to say the untagged latest keeps its traffic.
        if (!string.IsNullOrWhiteSpace(request.Tag))
        {
            CliOutput.MarkupLine(
                $"[dim]tag:[/]      {Markup.Escape(request.Tag)}" +
                " [grey](--no-traffic; untagged latest unmoved)[/]");
        }
        CliOutput.BlankLine();

        // Dry run: stage, validate, and report the C# NuGet dependency check -- no upload.
        if (s.DryRun)
        {
            // Returns before a progress reporter or DeployExecutor is created, so no upload or
            // polling can start on a dry run.
            return RunDryRun(request);
        }

        // JSON mode gets a silent reporter, so progress text does not mix into the JSON on stdout.
        // The console reporter turns its spinner off when output is redirected, for example into a
        // file or pipe.
        IDeployProgress progress = JsonMode
            ? SilentDeployProgress.Instance
            : new ConsoleDeployProgress(spinner: !Console.IsOutputRedirected);
        var executor = new DeployExecutor(cfg);
        var result = await executor.ExecuteAsync(request, progress, ct);

        // The process exit code always comes from the executor's result, in JSON and text mode
        // alike, and the switch below only chooses the message.
        if (JsonMode)
        {
            CliOutput.WriteJson(result.ToPayload(cfg));
            return result.ExitCode;
        }

        CliOutput.BlankLine();
        // Status is matched as a plain string; each known status prints its own follow-up.
        switch (result.Status)
        {
            case "deployed":
                CliOutput.MarkupLine($"[green]done[/] [bold]{Markup.Escape(result.Slug)}[/] is live in [bold]{result.Elapsed.TotalSeconds:F0}s[/]");
                // The URL comes from the config and the slug only; the tag is not part of it, and
                // the tag option's text says a tagged version is invoked through a request header
                // instead.
                CliOutput.MarkupLine($"        [dim]invoke:[/] POST {Markup.Escape(cfg.PublicFunctionUrl(result.Slug))} [dim](requires a pk_*/sk_* credential)[/]");
                break;
            case "failed":
                CliOutput.MarkupLine($"[red]failed[/]: {Markup.Escape(result.Message ?? "unknown error")}");
                break;
            case "timeout":
                // Quotes the requested timeout, not the elapsed time.
                CliOutput.MarkupLine($"[red]timeout[/]: deployment did not finish within {request.PollTimeoutSeconds}s");
                // A null deployment id prints as an empty argument rather than failing.
                CliOutput.MarkupLine($"        check status later: [bold]velbetec fn deploys get {Markup.Escape(result.DeploymentId ?? "")}[/]");
                break;
            case "session_expired":
                CliOutput.MarkupLine("[red]session expired[/]: run [bold]velbetec login[/] and re-check with the deployment id below.");
                CliOutput.MarkupLine($"        the build continues server-side: [bold]velbetec fn deploys get {Markup.Escape(result.DeploymentId ?? "")}[/]");
                break;
            default:
                // Detached (or any status we don't recognize): the upload was accepted.
                CliOutput.MarkupLine($"[green]accepted[/] deployment [bold]{Markup.Escape(result.DeploymentId ?? "")}[/] — not waiting for the build.");
                CliOutput.MarkupLine($"        check later: [bold]velbetec fn deploys get {Markup.Escape(result.DeploymentId ?? "")}[/]");
                break;
        }
        return result.ExitCode;
    }

    /// <summary>
    /// Prints what DeployBundler.BuildDryRunResult staged. The method never returns anything but
    /// success, so any staging or package-check failure has to surface from BuildDryRunResult
    /// itself.
    /// </summary>
    private int RunDryRun(DeployRequest request)
    {
        var result = DeployBundler.BuildDryRunResult(request);
        if (JsonMode)
        {
            // Package versions are emitted raw here, so an unpinned package shows a null version,
            // where the text output prints "(platform default)".
            CliOutput.WriteJson(new
            {
                dryRun = true,
                slug = result.Slug,
                kind = result.Kind,
                language = result.Language,
                env = result.Env,
                tag = result.Tag,
                files = result.Files,
                bytes = result.Bytes,
                vendoredProjects = result.VendoredProjects,
                packages = result.Packages.Select(p => new { id = p.Id, version = p.Version }),
            });
            return ExitCodes.Success;
        }

        CliOutput.MarkupLine("[bold]dry run[/] [dim]-- nothing was uploaded[/]");
        CliOutput.MarkupLine($"[dim]slug:[/]      {Markup.Escape(result.Slug)} ({Markup.Escape(result.Kind)})");
        CliOutput.MarkupLine($"[dim]language:[/]  {Markup.Escape(result.Language)}");
        CliOutput.MarkupLine($"[dim]env:[/]       {Markup.Escape(result.Env)}");
        if (!string.IsNullOrWhiteSpace(result.Tag))
        {
            CliOutput.MarkupLine($"[dim]tag:[/]       {Markup.Escape(result.Tag)}");
        }
        CliOutput.MarkupLine($"[dim]bundle:[/]    {result.Files} file(s), {DeployBundler.FormatBytes(result.Bytes)}");
        // Prints "(none)" rather than an empty label when no shared project was vendored.
        CliOutput.MarkupLine(
            result.VendoredProjects.Count > 0
                ? $"[dim]vendored:[/]  {string.Join(", ", result.VendoredProjects.Select(Markup.Escape))}"
                : "[dim]vendored:[/]  (none)");
        // The packages heading is printed only when at least one package was found.
        if (result.Packages.Count > 0)
        {
            CliOutput.MarkupLine("[dim]packages:[/]");
            foreach (var package in result.Packages)
            {
                CliOutput.MarkupLine($"  {Markup.Escape(package.Id)} {Markup.Escape(package.Version ?? "(platform default)")}");
            }
        }
        return ExitCodes.Success;
    }
}

/// <summary>Tail recent log lines for a deployed function at its own platform URL.</summary>
public sealed class FunctionsLogsCommand : PlatformCommand<FunctionsLogsCommand.Settings>
{
    /// <summary>
    /// Flags for logs. Tail and Level are passed to the platform as given and are not checked here;
    /// only --since is parsed locally.
    /// </summary>
    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<SLUG>")]
        public string Slug { get; init; } = string.Empty;

        [CommandOption("--env <ENV>")]
        [Description("Target env: dev | prod. Defaults to the logged-in session's env.")]
        public string? Env { get; init; }

        [CommandOption("--tail <N>")]
        [Description("Show only the most recent N lines.")]
        public int? Tail { get; init; }

        [CommandOption("--since <TIMESTAMP>")]
        [Description("Only lines at or after this ISO 8601 timestamp, e.g. 2026-08-30T00:00:00Z.")]
        public string? Since { get; init; }

        [CommandOption("--level <LEVEL>")]
        [Description("Filter by log level, e.g. error | warn | info.")]
        public string? Level { get; init; }

        /// <summary>
        /// --since is parsed here with the same helper RunAsync uses, so a value that passes
        /// validation always yields a timestamp later.
        /// </summary>
        public override ValidationResult Validate()
        {
            if (string.IsNullOrWhiteSpace(Slug))
            {
                return ValidationResult.Error("a function slug is required");
            }
            if (Since is not null && !TryParseSince(Since, out _))
            {
                return ValidationResult.Error("--since must be a parseable ISO 8601 timestamp");
            }
            return ValidationResult.Success();
        }
    }

    /// <summary>
    /// Parses <c>--since</c> as an ISO 8601 timestamp with the invariant
    /// culture. A value with no offset is taken as UTC.
    /// </summary>
    internal static bool TryParseSince(string value, out DateTime utc)
    {
        utc = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // AssumeUniversal applies only when the text has no offset: "…T10:00:00" is read as 10:00
        // UTC, while "…T10:00:00+02:00" keeps its offset and becomes 08:00 UTC at UtcDateTime
        // below. AllowWhiteSpaces accepts surrounding spaces.
        if (!DateTimeOffset.TryParse(
            value,
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal |
                System.Globalization.DateTimeStyles.AllowWhiteSpaces,
            out var offset))
        {
            return false;
        }
        utc = offset.UtcDateTime;
        return true;
    }

    protected override async Task<int> RunAsync(
        CommandContext context, Settings s, CancellationToken ct)
    {
        var env = ResolveEnv(s.Env);
        // As in declare, the client takes no env; the env goes on each call instead.
        var client = CreateClient(null);
        // The slug is resolved to a function record first, because the logs call is keyed by the
        // function's id, not its slug.
        var fn = await client.ResolveFunctionAsync(s.Slug, env, ct);
        // Calling this with a null Since is harmless: the helper returns false on null, so since
        // stays null and no time filter is sent.
        DateTime? since = TryParseSince(s.Since!, out var parsedSince) ? parsedSince : null;
        // The platform returns log lines newest-first; reverse for chronological tail.
        var result = await client.GetFunctionLogsAsync(
            fn.Id, env, s.Tail, since, s.Level, ct);
        // Reversed into chronological order, so the oldest returned line prints first. With --tail
        // 3 the three lines come back and print oldest to newest.
        var lines = result.Data.Reverse().ToArray();

        if (JsonMode)
        {
            // JSON output keeps the data field as the raw string; the exit-tail expansion below
            // happens only in text mode.
            CliOutput.WriteJson(lines.Select(l => new { l.Ts, l.Level, l.Replica, l.Region, l.Msg, l.TraceId, l.Data }).ToArray());
            return ExitCodes.Success;
        }
        // An empty result is reported as a yellow note and still counts as success.
        if (lines.Length == 0)
        {
            CliOutput.MarkupLine($"[yellow]No log lines for {Markup.Escape(s.Slug)}.[/]");
            return ExitCodes.Success;
        }
        foreach (var line in lines)
        {
            // Every field is escaped, so brackets in a log message are printed literally instead
            // of being read as Spectre markup.
            CliOutput.MarkupLine($"[dim]{Markup.Escape(line.Ts)}[/] [grey]{Markup.Escape(line.Level)}[/] {Markup.Escape(line.Msg)}");
            // An exit entry carries data.log_tail, shown indented under the event.
            foreach (var tailLine in ExitTailOf(line.Data))
            {
                // Tail lines are written with Line, unescaped and indented by two spaces, unlike
                // the MarkupLine event line above them.
                CliOutput.Line($"  {tailLine}");
            }
        }
        return ExitCodes.Success;
    }

    /// <summary>
    /// The <c>log_tail</c> an <c>exit:*</c> entry carries in its
    /// <c>data</c>, one entry per line, with the empty leavings a captured
    /// tail ends on dropped so the indented block shows only real
    /// output. An entry without one - every ordinary line - yields
    /// nothing; so does data that is not a JSON object at all.
    /// </summary>
    internal static IEnumerable<string> ExitTailOf(string? data)
    {
        if (string.IsNullOrWhiteSpace(data))
        {
            return [];
        }
        try
        {
            // The document is disposed when the method returns. The array built below holds copied
            // strings, so nothing depends on the document afterwards.
            using var document = System.Text.Json.JsonDocument.Parse(data);
            // The root must be an object holding a log_tail string. A number, array or null under
            // log_tail yields nothing rather than throwing.
            if (document.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object
                || !document.RootElement.TryGetProperty("log_tail", out var tail)
                || tail.ValueKind != System.Text.Json.JsonValueKind.String)
            {
                return [];
            }
            return tail.GetString()!
                .Split('\n')
                .Select(l => l.TrimEnd('\r'))
                .Where(l => l.Length > 0)
                .ToArray();
        }
        catch (System.Text.Json.JsonException)
        {
            return [];
        }
    }
}
