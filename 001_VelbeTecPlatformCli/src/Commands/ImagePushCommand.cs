/*
 * Builds a game server's container image for linux/amd64 from a local build context with docker
 * buildx, pushes it to the project's registry, and can then roll the game server's machine pools
 * onto the new tag. RunAsync runs a fixed order: refuse an existing tag, resolve the build
 * context, check buildx, obtain a push credential with retries, docker login, build and push, then
 * confirm the tag is listed with a pool-ready architecture. With --roll, each pool not already on
 * the tag gets the new version, and unless --detach is given WaitForRolloutAsync polls pools and
 * machines until no process runs an older version, a machine fails, the version is changed
 * elsewhere, or the deadline passes. The static Delay, DockerFactory and Now hooks are shared by
 * every instance and can be swapped in tests. Each refusal or failure is thrown as a CliError
 * carrying a code; in JSON mode step lines are skipped and one result object is written at the
 * end.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Images;
using VelbeTec.Platform.Cli.Output;
using VelbeTec.Platform.Cli.Scaffolding;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

/// <summary>
/// `velbetec image push` — builds a game server's linux/amd64 image and pushes it to
/// the project's Google Artifact Registry repository (CLI 07). Like `appwrite push`, it
/// ships from the project: the server runs the image, it does not build it.
/// </summary>
public sealed partial class ImagePushCommand : PlatformCommand<ImagePushCommand.Settings>
{
    // The first credential of a project waits for IAM to propagate.
    private const int CredentialAttempts = 12;

    /// <summary>
    /// With 12 attempts and a wait only between them, a project whose registry never becomes ready
    /// costs 11 waits of 15 s, 165 s in all, before registry_not_ready.
    /// </summary>
    private static readonly TimeSpan CredentialRetryDelay = TimeSpan.FromSeconds(15);
    /// <summary>
    /// The deadline is checked before this wait, not after it, so a rollout can run past its
    /// timeout by up to one interval plus the time of one poll.
    /// </summary>
    private static readonly TimeSpan RolloutPollInterval = TimeSpan.FromSeconds(10);

    // A machine converges on a version within a reconcile pass (SFMD-042c): the pass reads
    // the machine's own image and restarts its processes when the pool's version moves.
    // 20 minutes covers a large image pull; `--poll-timeout` overrides it.
    private const int DefaultRolloutTimeoutSeconds = 1200;

    // The provider outcomes that fail a rollout (CLI 07-d / SFMD-042c), named as the
    // provider records them in `last_error`.
    private const string PullFailure = "image_pull_failed";

    /// <summary>
    /// Any of these last_error values fails the rollout only when the machine's draining or dead
    /// time is not older than the rollout. Only the first two get their own hint in RolloutFailed;
    /// the third falls to the default hint.
    /// </summary>
    private static readonly string[] StartFailures = ["startup_failed", "start_timeout", "boot_timeout"];

    /// <summary>The architectures the on-boot pool reconciler deploys (SFMD-042c).</summary>
    private static readonly string[] PoolReadyArchitectures = ["amd64", "multi"];

    /// <summary>Tests: waiting between registry attempts and rollout polls.</summary>
    internal static Func<TimeSpan, CancellationToken, Task> Delay { get; set; } = Task.Delay;

    /// <summary>Tests: an imagined Docker.</summary>
    internal static Func<IDockerRunner>? DockerFactory { get; set; }

    /// <summary>Tests: the clock, so a rollout's own machine state is told from an older one.</summary>
    internal static Func<DateTimeOffset> Now { get; set; } = () => DateTimeOffset.UtcNow;

    /// <summary>
    /// Options parsed from the command line. Validate rejects bad values and combinations before
    /// RunAsync starts, so nothing is built or requested for an invalid call.
    /// </summary>
    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--slug <SLUG>")]
        [Description("The game server's function slug. The image is named after it; its pool runs it.")]
        public string Slug { get; init; } = string.Empty;

        [CommandOption("--src <DIR>")]
        [Description("Build context. Default: the current directory.")]
        public string Src { get; init; } = ".";

        [CommandOption("--dockerfile <PATH>")]
        [Description("Dockerfile to build with. Default: <src>/Dockerfile; for a C# game server without one, the CLI writes it.")]
        public string? Dockerfile { get; init; }

        /// <summary>
        /// When left out, RunAsync uses the UTC time as yyyyMMdd-HHmmss, fifteen characters that
        /// always match TagPattern, so only a tag given here needs checking.
        /// </summary>
        [CommandOption("--tag <TAG>")]
        [Description("Image version. Default: a UTC timestamp, e.g. 20260925-101500.")]
        public string? Tag { get; init; }

        /// <summary>
        /// Lifts the refusal only for a tag that is listed with no users; a tag with any InUseBy
        /// entry is refused regardless.
        /// </summary>
        [CommandOption("--overwrite")]
        [Description("Push over a tag that already exists in the project's registry. Refused for a tag a pool, a machine or a server process uses: a pool must not run two builds under one version — push a new tag instead.")]
        public bool Overwrite { get; init; }

        [CommandOption("--roll")]
        [Description("After the push, set the pool's image_version to this tag and wait until every server process of the pool runs it. The machines stay; each one replaces its processes in place as soon as it holds the image. Fails with rollout_failed on a machine that cannot pull the image or start the server, naming the machine and the phase that failed.")]
        public bool Roll { get; init; }

        [CommandOption("--detach")]
        [Description("With --roll: return as soon as the pool has the new version, without waiting for its processes to run it.")]
        public bool Detach { get; init; }

        /// <summary>
        /// Nullable so Validate can tell an option that was never given from one given without
        /// --roll.
        /// </summary>
        [CommandOption("--poll-timeout <SECONDS>")]
        [Description("With --roll: give up waiting after this many seconds (exit code 4, rollout_timeout). Default: 1200 (20 minutes).")]
        public int? PollTimeoutSeconds { get; init; }

        /// <summary>
        /// Passed to ResolveEnv as is; every registry and pool call below uses the environment it
        /// resolves.
        /// </summary>
        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        /// <summary>
        /// Checks run in order and the first failure is returned, so a call missing --slug reports
        /// only that.
        /// </summary>
        public override ValidationResult Validate()
        {
            if (string.IsNullOrWhiteSpace(Slug))
            {
                return ValidationResult.Error("--slug <SLUG> is required");
            }

            // Example: "v1.2_rc-3" passes; ".v1" and "-v1" fail on the first character, and any
            // tag of 129 or more characters fails the length bound.
            if (Tag is not null && !TagPattern().IsMatch(Tag))
            {
                return ValidationResult.Error("--tag must be a Docker tag: letters, digits, '_', '.', '-', at most 128, not starting with '.' or '-'");
            }

            // For example, --detach or --poll-timeout 600 without --roll is rejected, since
            // neither has any effect outside a rollout.
            if (!Roll && (Detach || PollTimeoutSeconds is not null))
            {
                return ValidationResult.Error("--detach and --poll-timeout apply only to --roll");
            }

            // Zero is refused as well as negative values, since a zero timeout would end the wait
            // after the first poll.
            if (PollTimeoutSeconds is { } seconds && seconds <= 0)
            {
                return ValidationResult.Error("--poll-timeout must be a positive number of seconds");
            }

            return ValidationResult.Success();
        }
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings settings, CancellationToken ct)
    {
        var env = ResolveEnv(settings.Env);
        var client = CreateClient();
        // A test factory, when set, replaces the real runner for the whole run; otherwise the
        // default runner shells out to docker.
        var docker = DockerFactory?.Invoke() ?? DockerRunner.Default;
        // Uses DateTime.UtcNow directly rather than the Now hook, so replacing Now in tests does
        // not change the default tag.
        var tag = settings.Tag ?? DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");

        // A used tag is refused before a single byte is built or pushed: the registry keeps
        // what it has and the CLI never overwrites it silently (SFMD-042c).
        await RefuseAnExistingTagAsync(client, env, settings.Slug, tag, settings.Overwrite, ct);

        // Resolve returns the context directory, the Dockerfile path and whether the Dockerfile
        // was written for a C# game server; every docker call below runs in that context
        // directory.
        var build = ImageBuildContextResolver.Resolve(settings.Src, settings.Dockerfile);
        Step(build.Generated ? "no Dockerfile — writing one for the C# game server" : $"Dockerfile: {build.DockerfilePath}");

        // Checked before the credential is requested, so a machine without buildx fails without
        // minting a registry credential.
        Require(
            docker.Run(["buildx", "version"], build.ContextDirectory),
            "docker buildx is not available",
            "install Docker Desktop, or the buildx plugin, and retry.",
            code: "docker_unavailable");

        var credentials = await IssueCredentialsAsync(client, env, ct);
        // The full reference is registry/repository/slug:tag; the same string is the -t target of
        // the build and appears in the JSON output.
        var image = $"{credentials.Registry}/{credentials.Repository}/{settings.Slug}:{tag}";

        // The secret is handed to docker as the extra argument alongside --password-stdin, which
        // makes docker read it from standard input instead of the argument list.
        Require(
            docker.Run(["login", "-u", credentials.Username, "--password-stdin", credentials.Registry], build.ContextDirectory, credentials.Secret),
            "docker login to the project's registry failed",
            "retry; the credential lives one hour.",
            code: "docker_login_failed");

        Step($"building {settings.Slug}:{tag} for linux/amd64 and pushing");
        // --push makes buildx push the single linux/amd64 image straight to the registry, so no
        // separate docker push step follows.
        Require(
            docker.Run(["buildx", "build", "--platform", "linux/amd64", "-f", build.DockerfilePath, "-t", image, "--push", build.ContextDirectory], build.ContextDirectory),
            "docker build or push failed",
            "fix the build error above and run again.",
            code: "image_build_failed");

        // A successful docker exit alone is not trusted; the tag must show up in the platform's
        // registry listing with a pool-ready architecture.
        var pushed = await VerifyPushedAsync(client, env, settings.Slug, tag, ct);
        Step($"pushed {settings.Slug}:{tag} ({pushed.Architecture})");

        // Collects the pools for the JSON output; it stays empty without --roll, and after a full
        // wait it is replaced by the pools as last polled.
        var pools = new List<CliMachinePoolDto>();
        // Pools whose version already equals the tag; the JSON marks them adopted false. A null
        // pop is keyed as the empty string here and everywhere else below.
        var unchanged = new HashSet<string>(StringComparer.Ordinal);
        if (settings.Roll)
        {
            var listed = await client.ListMachinePoolsAsync(settings.Slug, env, ct);
            // The image is already pushed at this point, so this error reports a push that
            // succeeded but has nowhere to roll out to.
            if (listed.Count == 0)
            {
                throw new CliError(
                    $"{settings.Slug} has no machine pool in {env}",
                    "the image is pushed; there is no pool to roll it out to.",
                    "create the pool on the game server's Hosting tab in the admin, or with the VelbeTec MCP tool `set_machine_pool`, then run with --roll again (or set the version there).",
                    code: "pool_not_found");
            }

            // Maps each pool's pop to the moment from which a machine's start failure counts as
            // this rollout's; only pools in this map are watched by WaitForRolloutAsync.
            var rolledSince = new Dictionary<string, DateTimeOffset>(StringComparer.Ordinal);
            foreach (var point in listed)
            {
                // A pool already on the tag gets no update request but is still watched, with the
                // current time as its start so that start failures recorded before this run are
                // ignored.
                if (point.ImageVersion == tag)
                {
                    pools.Add(point);
                    unchanged.Add(point.Pop ?? string.Empty);
                    rolledSince[point.Pop ?? string.Empty] = Now();
                    Step($"pool {settings.Slug} at {point.Pop} already runs {tag} — left unchanged, nothing to roll");
                    continue;
                }

                // Taken before the request as a fallback start time when the response carries no
                // UpdatedAt.
                var requestedAt = Now();
                // Sends the pool's current desired size and rooms per machine back unchanged, so
                // only the image version moves.
                var returned = await client.PutMachinePoolAsync(
                    settings.Slug, point.Pop ?? string.Empty, env,
                    new CliMachinePoolPutBody(point.DesiredSize, point.RoomsPerMachine, tag), ct);
                pools.Add(returned);
                // Prefers the server's UpdatedAt so the start time matches the server's clock;
                // keyed by the returned pop, falling back to the requested one.
                rolledSince[returned.Pop ?? point.Pop ?? string.Empty] = returned.UpdatedAt ?? requestedAt;
                Step($"pool {settings.Slug} at {point.Pop} is set to {tag} — each machine replaces its server processes once it holds the image");
            }

            // With --detach the command ends here, and the pools reported are those returned by
            // the update requests.
            if (!settings.Detach)
            {
                pools = await WaitForRolloutAsync(
                    client, env, settings.Slug, tag, rolledSince,
                    TimeSpan.FromSeconds(settings.PollTimeoutSeconds ?? DefaultRolloutTimeoutSeconds), ct);
            }
        }

        if (JsonMode)
        {
            // rollout is "detached", "converged" or null without --roll; "converged" can be
            // written only because any failure or timeout in the wait throws first.
            CliOutput.WriteJson(new
            {
                slug = settings.Slug,
                tag,
                image,
                architecture = pushed.Architecture,
                digest = pushed.Digest,
                generatedDockerfile = build.Generated,
                rollout = settings.Roll ? (settings.Detach ? "detached" : "converged") : (string?)null,
                pools = pools.Select(p => new
                {
                    pop = p.Pop,
                    adopted = !unchanged.Contains(p.Pop ?? string.Empty),
                    imageVersion = p.ImageVersion,
                    desiredSize = p.DesiredSize,
                    version = p.Version,
                    processesOnOlderVersion = p.ProcessesOnOlderVersion,
                }).ToList(),
            });
        }

        return ExitCodes.Success;
    }

    /// <summary>
    /// Waits until every server process of the pool reports the tag as its image (SFMD-042c).
    /// The signal is the machine's own reconcile pass: it sees the pool's new version, pulls
    /// the exact runtime digest and restarts its processes in place, so the CLI watches the
    /// machines move — and fails fast, with the provider's own outcome, when one cannot.
    /// </summary>
    private async Task<List<CliMachinePoolDto>> WaitForRolloutAsync(
        PlatformApiClient client, string env, string slug, string tag,
        IReadOnlyDictionary<string, DateTimeOffset> rolledSince, TimeSpan timeout, CancellationToken ct)
    {
        // Uses the Now hook, so tests that advance the clock can drive the timeout without real
        // waiting.
        var deadline = Now() + timeout;
        // Holds the last progress text printed, so an unchanged waiting line is printed once
        // rather than on every poll.
        string? reported = null;
        while (true)
        {
            var listed = await client.ListMachinePoolsAsync(slug, env, ct);
            // Only pools recorded in rolledSince are checked; a pool created after the update
            // requests is not part of this rollout.
            var points = listed.Where(p => rolledSince.ContainsKey(p.Pop ?? string.Empty)).ToList();

            foreach (var point in points)
            {
                var pop = point.Pop ?? string.Empty;
                // A pool whose version no longer equals the tag means another change replaced this
                // rollout, so waiting on it could never converge.
                if (point.ImageVersion != tag)
                {
                    throw new CliError(
                        $"{slug} at {pop} was set to {point.ImageVersion} while {tag} was rolling out",
                        "someone else changed the pool's version; this rollout is no longer the pool's.",
                        "check the game server's Hosting tab in the admin before pushing again.",
                        code: "rollout_superseded");
                }

                // Machines are listed for every watched pool on every poll, so a failing machine
                // is caught even while other pools still wait.
                var machines = await client.ListPoolMachinesAsync(slug, pop, env, ct);
                // The first machine whose error belongs to this rollout aborts the whole wait;
                // later machines are not inspected.
                var failed = machines.FirstOrDefault(m => FailedDuringRollout(m, rolledSince[pop]));
                if (failed is not null)
                {
                    throw RolloutFailed(slug, pop, tag, failed);
                }
            }

            // Convergence is read from each pool's count of processes on an older version, not
            // from the machine list.
            if (points.All(p => p.ProcessesOnOlderVersion == 0))
            {
                Step($"every server process of {slug} runs {tag}");
                return points;
            }

            // Example: two watched pools at pops A and B with 3 and 0 old processes give "A: 3
            // process(es) still on an older version".
            var waiting = string.Join("; ", points
                .Where(p => p.ProcessesOnOlderVersion > 0)
                .Select(p => $"{p.Pop}: {p.ProcessesOnOlderVersion} process(es) still on an older version"));
            // Checked after a full poll, so the timeout error carries the latest waiting text;
            // exit code 4 sets it apart from other failures.
            if (Now() >= deadline)
            {
                throw new CliError(
                    $"the rollout of {slug}:{tag} did not finish within {timeout.TotalSeconds:0}s",
                    waiting,
                    $"the pool keeps rolling on its own. A server that never starts on {tag} without the machine reporting it shows only in `velbetec fn logs {slug}`; the machines are on the game server's Hosting tab in the admin.",
                    exitCode: 4,
                    code: "rollout_timeout");
            }

            if (waiting != reported)
            {
                Step("waiting — " + waiting);
            }

            reported = waiting;
            // Goes through the Delay hook and the cancellation token, so tests skip real waits and
            // a cancelled command stops here.
            await Delay(RolloutPollInterval, ct);
        }
    }

    /// <summary>
    /// Whether a machine's last_error belongs to this rollout rather than to an earlier one.
    /// A pull failure counts while the machine is not dead; a start failure counts only when
    /// its recorded failed-at time is not older than the rollout.
    /// </summary>
    private static bool FailedDuringRollout(CliPoolMachineDto machine, DateTimeOffset since)
    {
        // A pull failure counts no matter when it was recorded, as long as the machine is not
        // dead.
        if (machine.LastError == PullFailure)
        {
            return machine.State != "dead";
        }

        // A start failure needs a draining time, or failing that a dead time, not older than the
        // rollout start; with neither set it does not count. Example: a machine that began
        // draining two minutes before the update is ignored.
        return machine.LastError is not null && StartFailures.Contains(machine.LastError)
            && (machine.DrainingAt ?? machine.DeadAt) is { } failedAt && failedAt >= since;
    }

    private static CliError RolloutFailed(string slug, string pop, string tag, CliPoolMachineDto machine)
    {
        // A machine without a startup report yields no cause, and the error carries only the
        // summary and hint.
        var reports = machine.StartupReport ?? [];
        // The most recent failed report is the preferred cause; the most recent provider report is
        // the fallback.
        var lastFailure = reports.Where(r => r.Status == "failed").MaxBy(r => r.At);
        var forensics = reports.Where(r => r.Source == "provider").MaxBy(r => r.At);
        // Example: a failed report for phase "start" with exit code 1 and no detail gives "phase
        // start failed (exit 1): no output reported".
        var cause = lastFailure is not null
            ? $"phase {lastFailure.Phase} failed{(lastFailure.ExitCode is { } exit ? $" (exit {exit})" : string.Empty)}: {lastFailure.Detail ?? "no output reported"}"
            : forensics is not null ? $"the provider saw: {forensics.Detail}" : null;
        // Picks the hint from last_error; boot_timeout and any other value get the default
        // unreachable-machine hint.
        var hint = machine.LastError switch
        {
            PullFailure =>
            $"the machine keeps serving the version it holds and retries the pull every 30 s; each failure is written to `velbetec fn logs {slug}`. Fix the image or the tag and push again, or set the previous version back.",
            "startup_failed" =>
            $"the server did not start from {tag}: fix it and push a new tag. The pool replaces the machine on its own.",
            "start_timeout" =>
            $"the container started but the server never connected to the platform; check that it opens its VelbeTec connection at start, and `velbetec fn logs {slug}`.",
            _ => "the machine never became reachable; the pool requests a replacement on its own. If it repeats, report the machine id.",
        };
        return new CliError(
            $"{slug} at {pop}: machine {machine.Id} failed while rolling out {tag} — {machine.LastError}",
            cause, hint, code: "rollout_failed");
    }

    /// <summary>
    /// Resolving and refusing happen once, before the credential is minted and before docker
    /// runs anywhere — a tag that does not push must not cost a build (CLI 07-d).
    /// </summary>
    private static async Task RefuseAnExistingTagAsync(
        PlatformApiClient client, string env, string slug, string tag, bool overwrite, CancellationToken ct)
    {
        var overview = await client.ListServerImagesAsync(env, ct);
        // Images are matched by exact name equal to the slug and tags by exact text; no image or
        // no matching tag means the tag is free.
        var image = overview.Images.FirstOrDefault(i => i.Name == slug);
        var existing = image?.Tags.FirstOrDefault(t => t.Tag == tag);
        if (existing is null)
        {
            return;
        }

        var usedBy = existing.InUseBy ?? [];
        // A tag any pool, machine or process uses is refused even with --overwrite, before any
        // build.
        if (usedBy.Length > 0)
        {
            throw new CliError(
                $"{slug}:{tag} already exists and is in use in {string.Join(", ", usedBy)}",
                "re-pushing a tag a pool runs would put two different builds under one version, so it is never overwritten, not even with --overwrite.",
                "push a new tag; leaving out --tag gives a fresh timestamp. Then roll the pool to it with --roll.",
                code: "image_tag_exists");
        }

        // An unused existing tag is refused unless --overwrite is given, in which case the method
        // returns and the push replaces it.
        if (!overwrite)
        {
            throw new CliError(
                $"{slug}:{tag} already exists in the project's registry",
                $"it points at {existing.Digest ?? "an earlier build"}; no pool, machine or server process uses it.",
                "push a new tag; leaving out --tag gives a fresh timestamp. To replace this unused tag on purpose, run again with --overwrite.",
                code: "image_tag_exists");
        }
    }

    private async Task<CliServerImageCredentialsDto> IssueCredentialsAsync(
        PlatformApiClient client, string env, CancellationToken ct)
    {
        // No upper bound in the loop header; the loop ends by returning a credential or breaking
        // on the last attempt.
        for (var attempt = 1; ; attempt++)
        {
            var credentials = await client.IssueServerImageCredentialsAsync(env, ct);
            // A null credential means the registry is not ready yet rather than a hard failure, so
            // it is retried.
            if (credentials is not null)
            {
                return credentials;
            }

            // Breaks before waiting on the last attempt, so no delay is wasted after the final
            // try.
            if (attempt == CredentialAttempts)
            {
                break;
            }

            Step("the registry is not ready for this project yet — retrying");
            await Delay(CredentialRetryDelay, ct);
        }

        throw new CliError(
            "the registry could not issue a push credential yet",
            "a project's first credential waits for Google IAM to propagate; that can take a few minutes.",
            "run the same command again in a minute.",
            code: "registry_not_ready");
    }

    /// <summary>
    /// The server reads the digest from the registry: a push it cannot see means the
    /// credential did not reach the project's repository.
    /// </summary>
    private static async Task<CliServerImageTagDto> VerifyPushedAsync(
        PlatformApiClient client, string env, string slug, string tag, CancellationToken ct)
    {
        // Five listings with 3 s between them give the registry about 12 s of waiting to show a
        // freshly pushed tag.
        for (var attempt = 1; attempt <= 5; attempt++)
        {
            var overview = await client.ListServerImagesAsync(env, ct);
            var tags = overview.Images.FirstOrDefault(i => i.Name == slug)?.Tags;
            var found = tags?.FirstOrDefault(t => t.Tag == tag);
            if (found is not null)
            {
                // Only amd64 or multi pass; a null architecture is refused too and reported as
                // "unknown".
                if (!PoolReadyArchitectures.Contains(found.Architecture))
                {
                    throw new CliError(
                        $"{slug}:{tag} was pushed as {found.Architecture ?? "unknown"}, which a pool refuses",
                        "pool machines run linux/amd64.",
                        "check the Dockerfile's base image supports linux/amd64.",
                        code: "image_architecture_mismatch");
                }

                return found;
            }

            if (attempt < 5)
            {
                await Delay(TimeSpan.FromSeconds(3), ct);
            }
        }

        throw new CliError(
            $"{slug}:{tag} is not in the project's registry after the push",
            null,
            "run `velbetec image push` again; if it persists, check the registry in the admin (Hosting).",
            code: "image_not_listed");
    }

    /// <summary>
    /// Turns a failed docker call into a CliError whose detail is the process diagnostics and whose
    /// code names the failed step.
    /// </summary>
    private static void Require(ProcessResult result, string summary, string hint, string code)
    {
        if (!result.Ok)
        {
            throw new CliError(summary, result.Diagnostics, hint, code: code);
        }
    }

    /// <summary>
    /// Messages are escaped so brackets in slugs, tags or paths are printed literally instead of
    /// read as console markup.
    /// </summary>
    private void Step(string message)
    {
        if (!JsonMode)
        {
            CliOutput.MarkupLine("[dim]•[/] " + Markup.Escape(message));
        }
    }

    // A Docker tag: at most 128 characters, not starting with '.' or '-'.
    [GeneratedRegex(@"^[A-Za-z0-9_][A-Za-z0-9_.-]{0,127}$")]
    private static partial Regex TagPattern();
}
