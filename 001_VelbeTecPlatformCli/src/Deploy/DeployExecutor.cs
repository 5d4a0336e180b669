using System.Net.Http.Json;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Configuration;
using VelbeTec.Platform.Cli.Output;

namespace VelbeTec.Platform.Cli.Deploy;

/// <summary>
/// Everything between <c>velbetec deploy</c> getting its inputs and the terminal state of a deployment: stage + bundle the
/// source, upload it, hand the client id back immediately when <c>--detach</c>ed, otherwise poll to a terminal state. Pulled
/// out of the command class for the same reason as <see cref="DeployPoller"/>: the whole flow can be driven without the
/// command class in the way.
/// </summary>
public sealed class DeployExecutor
{
    private readonly CliConfig _config;

    public DeployExecutor(CliConfig config)
    {
        _config = config;
    }

    /// <summary>
    /// Bundles the staged source and drives the whole deploy. Bundling happens on a live spinner on <paramref
    /// name="progress"/>; <see cref="DeployPoller"/> reports its phases through the same <paramref name="progress"/>.
    /// </summary>
    /// <exception cref="CliError">From staging / bundling, or an API error from the upload itself.</exception>
    public async Task<DeployOutcome> ExecuteAsync(DeployRequest request, IDeployProgress progress, CancellationToken ct)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // The temp name carries a fresh GUID, so two deploys of the same slug running at once
        // never share or delete each other's tarball.
        var tarballPath = Path.Combine(Path.GetTempPath(), $"velbetec-{request.Slug}-{Guid.NewGuid():N}.tar.gz");
        // Assigned inside the step lambda; null until staging has returned, which is how the
        // finally block knows whether there is a tree to remove.
        string? stageDir = null;

        try
        {
            // Staging is here (rather than in the command class) deliberately: the scratch source tree is a second full copy
            // of the user's project, and leaving it in %TMP% for the machine's lifetime after every deploy is a bad trade.
            var (bytes, files, vendored) = await progress.StepAsync("bundling source...", async () =>
            {
                (stageDir, var v) = DeployBundler.StageWithVendoredDeps(request.Source, request.Language);
                // A shared class library that escapes the project folder is still a manifest's worth of bytes to
                // deploy, but its .csproj `<PackageReference>`s would otherwise land in the bundle un-listed (the bundler only
                // knows the bundle-root project). Fail fast, before upload.
                if (request.Language == "csharp")
                {
                    DeployBundler.ValidateStagedPackageReferences(stageDir);
                }

                // Bundles the staged copy, not request.Source, so vendored dependencies and the
                // validated tree are what get uploaded.
                var (b, f) = await DeployBundler.BundleAsync(stageDir, tarballPath);
                return (b, f, v);
            });
            // Reported only after the spinner step has finished, so the summary line is never
            // drawn underneath a live spinner.
            progress.Bundled(bytes, files, vendored, request.Language);

            // No client-wide timeout: an upload has no short budget; UploadAsync caps it with --poll-timeout instead.
            using var http = new HttpClient(new SessionRefreshHandler(_config))
            {
                BaseAddress = new Uri(_config.ResolvedApiUrl),
                Timeout = Timeout.InfiniteTimeSpan,
            };
            // The bundle and binding blobs in this request are multipart, so they go along a second time when the
            // handler has to reauthenticate and retry it.
            PlatformAuth.AttachIdentity(http, _config, request.Env);
            // Only reached once bundling has succeeded; a staging or validation failure never
            // sends anything to the platform.
            var started = await UploadAsync(http, request, tarballPath, ct);
            progress.Accepted(started);

            // No short GET retry wrapper: the only retried bit is the 401 handshake above, and retrying a deploy POST would
            // risk two builds of the same bundle.
            if (request.Detach)
            {
                // Detached still counts as success: the build carries on server-side and the
                // caller gets the id to check it later.
                return DeployOutcome.Detached(request.Slug, started.Id, sw.Elapsed);
            }

            var poller = new DeployPoller(http);
            // The same --poll-timeout that capped the upload is handed to the poll in full, so the
            // poll's budget starts fresh rather than continuing from what the upload used.
            var poll = await poller.PollAsync(started, TimeSpan.FromSeconds(request.PollTimeoutSeconds), progress.Phase, ct);
            return DeployOutcome.FromPoll(request.Slug, started.Id, poll);
        }
        catch (DeployStagingException e)
        {
            // Staging problems are a user/bundle error (exit 1), the same bucket as bad input, not
            // a platform error.
            throw new CliError("deploy bundle could not be staged", e.Message, null, "invalid_bundle", 1);
        }
        finally
        {
            // The finally block runs on every exit, including detach, timeout and Ctrl-C, so the
            // tarball and staged copy never outlive the command.
            try { File.Delete(tarballPath); } catch { /* tmp leftover is not worth failing a deploy over; the OS reaps it */ }
            try
            {
                // Recursive, because the staged tree holds the whole copied project plus vendored
                // dependencies.
                if (stageDir is not null) Directory.Delete(stageDir, recursive: true);
            }
            catch { /* same again */ }
        }
    }

    /// <summary>
    /// <c>--poll-timeout</c> is the CLI's total deploy-time budget (ADR-20260709-036, default 120s), not just the poll's:
    /// the same value caps this upload too. Left unbounded here, a pipe that stopped moving bytes would stall a command whose
    /// budget had long expired. On expiry this is an exit-4 <see cref="CliError"/> rather than a bare
    /// <c>OperationCanceledException</c> stack trace.
    /// </summary>
    private static async Task<DeploymentInfo> UploadAsync(
        HttpClient http,
        DeployRequest request,
        string tarballPath,
        CancellationToken ct)
    {
        // Linked to ct, so a user's Ctrl-C still cancels at once; the CancelAfter budget only adds
        // an upper bound on top of it.
        using var budget = CancellationTokenSource.CreateLinkedTokenSource(ct);
        budget.CancelAfter(TimeSpan.FromSeconds(request.PollTimeoutSeconds));

        // A 65 MB multipart bundle is too expensive to buffer just so a post-expiry retry has it again, and
        // FileStream is not re-readable — so it is rebuilt per attempt.
        using var message = new HttpRequestMessage(HttpMethod.Post, "/api/v1/platform-functions/" + Uri.EscapeDataString(request.Slug) + "/deployments")
        {
            Content = BuildForm(request, tarballPath),
        };
        // The handler calls this factory to get a fresh form with a newly opened file stream
        // whenever it has to resend the request.
        message.Options.Set(SessionRefreshHandler.ContentFactoryOption, () => BuildForm(request, tarballPath));
        HttpResponseMessage response;
        try
        {
            response = await http.SendAsync(message, budget.Token);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new CliError(
                "the bundle upload did not finish in time",
                $"gave up after {request.PollTimeoutSeconds}s uploading the bundle for {request.Slug}.",
                "raise --poll-timeout, check the connection, then retry — nothing was deployed.",
                "upload_timeout",
                4);
        }

        using (response)
        {
            if (!response.IsSuccessStatusCode)
            {
                // Any non-2xx answer to the upload is the exit-2 platform API error bucket.
                throw await ApiError.FromResponseAsync(response, ct, "deploy " + request.Slug, 2);
            }

            // The deserialised body is what later supplies the deployment id and the starting
            // phase for polling.
            return await response.Content.ReadFromJsonAsync<DeploymentInfo>(ct);
        }
    }

    private static MultipartFormDataContent BuildForm(DeployRequest request, string tarballPath)
    {
        // kind, language and target_env are always sent; every other part below is optional.
        var form = new MultipartFormDataContent
        {
            { new StringContent(request.Kind), "kind" },
            { new StringContent(request.Language), "language" },
            { new StringContent(request.Env), "target_env" },
        };

        // The manifest's binding channels (ADR-20260704-029); each part is sent only when the manifest has it.
        var (envJson, secretsJson, scalingJson, triggersJson) = DeployBundler.ReadManifestBindings(request.Source);
        if (envJson is not null)
        {
            form.Add(new StringContent(envJson), "env");
        }
        if (secretsJson is not null)
        {
            form.Add(new StringContent(secretsJson), "secrets");
        }
        // The scaling object is all-string; the platform maps keep+validate (ADR-20260705-033) — the CLI does not allowlist
        // names client-side, because server-side skips must stay a 200 the user sees, not a client-side rejection.
        if (scalingJson is not null)
        {
            form.Add(new StringContent(scalingJson), "scaling");
        }
        if (triggersJson is not null)
        {
            form.Add(new StringContent(triggersJson), "triggers");
        }

        // Preview label: only flags a build for execution on the /preview/{id}/ route while the rollout gate is
        // open; ignored end to end while the gate is closed, so a label from the very first CLI build is inert.
        if (!string.IsNullOrWhiteSpace(request.Tag))
        {
            form.Add(new StringContent(request.Tag), "tag");
        }

        // The multipart part's filename is what the control plane logs; keep it tied to the slug rather than the temp path.
        var stream = new StreamContent(new FileStream(tarballPath, FileMode.Open, FileAccess.Read, FileShare.Read));
        stream.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/gzip");
        // Named after the slug, so the uploaded filename is the same on every attempt and every
        // machine.
        form.Add(stream, "source", request.Slug + ".tar.gz");

        return form;
    }
}
