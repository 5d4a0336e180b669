// Stand-in for the platform API: functions per env. Declare, list, delete, the bundle upload and its
// deployment (one phase further per poll), deploy history, redeploy and rollback, enable/disable,
// scale, replicas, logs, room configuration and world maps. Nothing is built or run: a deploy is the
// record of a checked bundle, and replicas are rows that follow the scaling spec.
using System.Formats.Tar;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.FunctionBuild;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Matchmaking;
using VelbeTec.Platform.Application.PlatformRuntime;
using VelbeTec.Platform.Application.WorldMaps;
using VelbeTec.Platform.Domain.Functions;
using static VelbeTec.Platform.Stubs.PlatformApi.PlatformApiStandIn;

namespace VelbeTec.Platform.Stubs.PlatformApi;

public static class FunctionEndpoints
{
    private static readonly string[] Kinds = ["cloud_function", "game_server"];
    private static readonly string[] Levels = ["debug", "info", "warn", "error"];

    private sealed record DeclareBody(string? Name, string? Slug, string? Kind, string? Runtime, string? Description,
        string[]? Secrets, Dictionary<string, string>? EnvVars, string? HostingMode, string? ExecutorRun);

    private sealed record DeclaredRow(string Id, string Slug, string Kind, string DeployStatus);

    private sealed record DeployRow(string Id, string Sha, string ShortSha, string Status, string BuildStatus, string? BuildError,
        DateTime StartedAt, DateTime? FinishedAt, string[] FunctionsDeployed, string[] FunctionsFailed);

    private sealed record OpsRow(string Id, string Slug, string Status, ScalingSpecDto ScalingCurrent);

    private sealed record ReplicaRow(string Id, string FunctionId, string DeployId, string Region, string Status, DateTime? StartedAt, long UptimeS);

    public static void Map(WebApplication app, StandInState s)
    {
        app.MapGet("/api/v1/platform-functions", (HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var env = s.EnvOf(ctx);
                return Ok(s.Functions.Where(f => f.Env == env).Select(f => new PlatformFunctionDto(
                    f.Id, s.ProjectId, f.Name, f.Slug, f.Kind, f.Language,
                    f.LiveDeployId is null ? "" : RuntimeUrl(ctx, env, f.Slug),
                    f.Enabled ? f.DeployStatus : "disabled", f.CreatedAt, f.UpdatedAt)).ToArray());
            }
        });

        app.MapDelete("/api/v1/platform-functions/{slug}", (string slug, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var env = s.EnvOf(ctx);
                var fn = s.FunctionBySlug(env, slug) ?? throw NotFound(slug, env);
                s.Functions.Remove(fn);
                return Results.NoContent();
            }
        });

        app.MapPost("/api/v1/functions", async (HttpContext ctx) =>
        {
            var b = await Body<DeclareBody>(ctx.Request);
            lock (s.Gate)
            {
                var env = s.EnvOf(ctx);
                FunctionSlug.Validate(b.Slug!);
                if (!Kinds.Contains(b.Kind))
                    throw Invalid("kind must be cloud_function or game_server.");
                if (b.Kind == "cloud_function" && string.IsNullOrWhiteSpace(b.Runtime))
                    throw Invalid("a cloud_function needs a runtime: dotnet10 | nodejs22 | python312 | go122.");
                if (b.Kind == "cloud_function" && LanguageOf(b.Runtime) is null)
                    throw Invalid($"runtime '{b.Runtime}' is not one of dotnet10 | nodejs22 | python312 | go122.");
                if (b.Kind != "game_server" && (b.HostingMode is not null || b.ExecutorRun is not null))
                    throw Invalid("hosting_mode and executor_run apply to a game_server only.");
                PlatformManifestReader.ValidateDeclaredSecretNames(b.Secrets ?? []);
                PlatformManifestReader.ValidateDeclaredEnvVarNames(b.EnvVars?.Keys ?? (IEnumerable<string>)[]);
                if (s.FunctionBySlug(env, b.Slug!) is not null)
                    throw DomainException.Conflict("function_exists", $"a function '{b.Slug}' already exists in env '{env}'.");
                var fn = new Fn
                {
                    Id = StandInState.NewId("fn"), Env = env, Name = string.IsNullOrWhiteSpace(b.Name) ? b.Slug! : b.Name, Slug = b.Slug!,
                    Kind = b.Kind!, Runtime = b.Kind == "cloud_function" ? b.Runtime : null, Language = LanguageOf(b.Runtime) ?? "",
                    Description = b.Description, Secrets = [.. b.Secrets ?? []], EnvVars = b.EnvVars ?? [],
                    HostingMode = b.HostingMode, ExecutorRun = b.Kind == "game_server" ? b.ExecutorRun ?? "studio-external" : null,
                    Scaling = ScalingOf(PlatformScaleDefaults.Resolve(null, b.Kind!)),
                };
                s.Functions.Add(fn);
                s.Log(fn, $"declared {fn.Kind} {fn.Slug}" + (fn.Runtime is null ? "" : $" ({fn.Runtime})"));
                return Ok(new DeclaredRow(fn.Id, fn.Slug, fn.Kind, fn.DeployStatus), 201);
            }
        });

        // -- deploy: upload, then one phase per poll --------------------------------------

        app.MapPost("/api/v1/platform-functions/{slug}/deployments", async (string slug, HttpContext ctx) =>
        {
            var form = await ctx.Request.ReadFormAsync();
            var source = form.Files["source"] ?? throw DomainException.BadRequest("the multipart body carries no 'source' bundle.");
            using var buffer = new MemoryStream();
            await source.CopyToAsync(buffer);
            var bytes = buffer.ToArray();
            string kind = form["kind"].ToString(), language = form["language"].ToString();
            var (problem, manifest, files) = Inspect(bytes, kind);
            lock (s.Gate)
            {
                var env = s.EnvOf(ctx);
                var targetEnv = form["target_env"].ToString();
                if (targetEnv.Length > 0 && targetEnv != env)
                    throw new DomainException(403, "env_not_linked", "Env not linked", $"target_env '{targetEnv}' is not this session's env '{env}'.");
                FunctionSlug.Validate(slug);
                if (!Kinds.Contains(kind)) throw Invalid("kind must be cloud_function or game_server.");
                var fn = s.FunctionBySlug(env, slug);
                if (fn is null)
                {
                    fn = new Fn
                    {
                        Id = StandInState.NewId("fn"), Env = env, Name = slug, Slug = slug, Kind = kind, Language = language,
                        ExecutorRun = kind == "game_server" ? "cloud-run" : null, Scaling = ScalingOf(PlatformScaleDefaults.Resolve(null, kind)),
                    };
                    s.Functions.Add(fn);
                    s.Log(fn, $"declared {kind} {slug} by its first deploy");
                }
                else if (fn.Kind != kind)
                    throw DomainException.Conflict("kind_conflict", $"'{slug}' is a {fn.Kind}; it cannot be deployed as a {kind}.");
                else if (fn.Kind == "game_server" && fn.ExecutorRun != "cloud-run")
                    throw DomainException.Conflict("executor_run_conflict", $"game server '{slug}' runs {fn.ExecutorRun}, not cloud-run; it is not deployed here.");

                var deploy = new Deploy
                {
                    Id = StandInState.NewId("dep"), Env = env, FunctionId = fn.Id, Slug = slug, Kind = kind,
                    Sha = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant(), Tag = NullIfEmpty(form["tag"].ToString()),
                    BundleProblem = problem, Manifest = manifest, BundleFiles = files,
                };
                s.Deploys.Add(deploy);
                fn.DeployStatus = "building";
                s.Log(fn, $"deployment {deploy.Id} queued ({bytes.Length} bytes, {files} files)");
                return Ok(Info(s, ctx, deploy), 202);
            }
        });

        app.MapGet("/api/v1/deployments/{id}", (string id, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var deploy = DeployIn(s, ctx, id);
                Advance(s, ctx, deploy);
                return Ok(Info(s, ctx, deploy));
            }
        });

        app.MapGet("/api/v1/function-deploys", (HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var env = s.EnvOf(ctx);
                return Ok(AuthEndpoints.PageOf(s.Deploys.Where(d => d.Env == env).OrderByDescending(d => d.StartedAt).Select(Row).ToList()));
            }
        });

        app.MapPost("/api/v1/functions/{id}:redeploy", (string id, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var fn = s.FunctionById(s.EnvOf(ctx), id);
                var live = s.Deploys.FirstOrDefault(d => d.Id == fn.LiveDeployId)
                    ?? throw DomainException.Conflict("nothing_deployed", $"'{fn.Slug}' has no deployed version to redeploy.");
                return Ok(Row(Republish(s, fn, live, $"redeployed {live.ShortSha}")));
            }
        });

        app.MapPost("/api/v1/functions/{id}:rollback", async (string id, HttpContext ctx) =>
        {
            var body = await Body<RollbackRequest>(ctx.Request);
            lock (s.Gate)
            {
                var fn = s.FunctionById(s.EnvOf(ctx), id);
                var target = s.Deploys.FirstOrDefault(d => d.Id == body.DeployId && d.FunctionId == fn.Id)
                    ?? throw new DomainException(404, "deployment_not_found", "Deployment not found",
                        $"'{body.DeployId}' is not a deploy of '{fn.Slug}'.");
                if (target.Status != "archived")
                    throw DomainException.Conflict("deploy_not_archived",
                        $"deploy '{target.Id}' is {target.Status}; only an earlier deploy (archived) can be rolled back to.");
                return Ok(Row(Republish(s, fn, target, $"rolled back to {target.Id} ({target.ShortSha})")));
            }
        });

        app.MapPost("/api/v1/functions/{id}:enable", (string id, HttpContext ctx) => Toggle(s, ctx, id, true));
        app.MapPost("/api/v1/functions/{id}:disable", (string id, HttpContext ctx) => Toggle(s, ctx, id, false));

        app.MapPost("/api/v1/functions/{id}:scale", async (string id, HttpContext ctx) =>
        {
            var spec = (await Body<ScaleFunctionRequest>(ctx.Request)).ScalingCurrent;
            lock (s.Gate)
            {
                var fn = s.FunctionById(s.EnvOf(ctx), id);
                var errors = new Dictionary<string, string[]>();
                if (spec?.Policy is null || !PlatformScaleDefaults.Policies.Contains(spec.Policy)) errors["scaling_current.policy"] = ["manual or auto."];
                if (spec?.DesiredReplicas is not >= 0) errors["scaling_current.desired_replicas"] = [">= 0."];
                if (spec?.MinReplicas is not >= 0) errors["scaling_current.min_replicas"] = [">= 0."];
                if (spec?.MaxReplicas is not >= 1) errors["scaling_current.max_replicas"] = [">= 1."];
                if (errors.Count == 0 && spec!.MinReplicas > spec.MaxReplicas) errors["scaling_current.min_replicas"] = ["cannot exceed max_replicas."];
                if (errors.Count > 0) throw DomainException.Validation(errors);
                fn.Scaling = new Scaling { Policy = spec!.Policy!, DesiredReplicas = spec.DesiredReplicas!.Value, MinReplicas = spec.MinReplicas!.Value, MaxReplicas = spec.MaxReplicas!.Value };
                fn.UpdatedAt = DateTime.UtcNow;
                s.FollowScaling(fn);
                s.Log(fn, $"scaled: policy={spec.Policy} desired={spec.DesiredReplicas} min={spec.MinReplicas} max={spec.MaxReplicas}");
                return Ok(Ops(fn));
            }
        });

        app.MapGet("/api/v1/functions/{id}/logs", (string id, int? limit, string? from, string? level, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var fn = s.FunctionById(s.EnvOf(ctx), id);
                DateTime? since = from is null ? null : DateTimeOffset.TryParse(from, out var f) ? f.UtcDateTime
                    : throw DomainException.BadRequest($"from '{from}' is not an ISO 8601 timestamp.");
                var floor = level is null ? 0 : Array.IndexOf(Levels, level.ToLowerInvariant());
                if (floor < 0) throw DomainException.BadRequest($"level is one of {string.Join(", ", Levels)}.");
                // Newest first, as the platform's log surface pages; the CLI turns it into a tail.
                var lines = fn.Logs.Where(l => (since is null || l.Ts >= since) && Array.IndexOf(Levels, l.Level) >= floor)
                    .Reverse().Take(limit is > 0 ? limit.Value : 100)
                    .Select(l => new LogLineDto(l.Ts.ToString("o"), l.Level, l.Replica, l.Msg, l.TraceId, l.Data, l.Region)).ToList();
                return Ok(AuthEndpoints.PageOf(lines));
            }
        });

        app.MapGet("/api/v1/functions/{id}/replicas", (string id, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var fn = s.FunctionById(s.EnvOf(ctx), id);
                var now = DateTime.UtcNow;
                // A restart or stop asked for earlier has happened by the next look.
                foreach (var r in fn.Replicas)
                {
                    if (r.Status == "restarting") { r.Status = "running"; r.StartedAt = now; }
                    else if (r.Status == "stopping") { r.Status = "stopped"; r.StartedAt = null; }
                }
                return Ok(new { data = fn.Replicas.Select(r => new ReplicaRow(r.Id, r.FunctionId, r.DeployId, r.Region, r.Status, r.StartedAt,
                    r.Status == "running" && r.StartedAt is { } at ? (long)(now - at).TotalSeconds : 0)).ToArray() });
            }
        });

        app.MapPost("/api/v1/function-replicas/{id}:restart", (string id, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var (fn, r) = ReplicaIn(s, ctx, id);
                r.Status = "restarting";
                s.Log(fn, $"replica {r.Id} restarted", replica: r.Id);
                return Ok(ReplicaRowOf(r));
            }
        });

        app.MapPost("/api/v1/function-replicas/{id}:stop", async (string id, HttpContext ctx) =>
        {
            var body = await OptionalBody<StopReplicaRequest>(ctx.Request);
            lock (s.Gate)
            {
                var (fn, r) = ReplicaIn(s, ctx, id);
                if (r.Status is "stopping" or "stopped")
                    throw DomainException.Conflict("replica_stopped", $"replica '{id}' is already {r.Status}.");
                r.Status = "stopping";
                s.Log(fn, $"replica {r.Id} stopped" + (body?.Reason is null ? "" : ": " + body.Reason), "warn", r.Id);
                return Ok(ReplicaRowOf(r));
            }
        });

        // -- room configuration (game servers) ---------------------------------------------

        app.MapGet("/api/v1/functions/{id}/room-config", (string id, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var fn = GameServer(s, ctx, id);
                return fn.RoomConfig is null
                    ? throw new DomainException(404, "room_config_not_found", "Room configuration not found", $"'{fn.Slug}' has no room configuration.")
                    : Ok(RoomDto(fn));
            }
        });

        app.MapPut("/api/v1/functions/{id}/room-config", async (string id, HttpContext ctx) =>
        {
            var b = await Body<RoomConfigurationPutRequest>(ctx.Request);
            lock (s.Gate)
            {
                var fn = GameServer(s, ctx, id);
                var created = fn.RoomConfig is null;
                fn.RoomConfig = new RoomConfig
                {
                    Capacity = b.Capacity, ReservationTtlSeconds = b.ReservationTtlSeconds, RoomLifetimeSeconds = b.RoomLifetimeSeconds,
                    RoomIdleTimeoutSeconds = b.RoomIdleTimeoutSeconds, MaxRooms = b.MaxRooms, Version = (fn.RoomConfig?.Version ?? 0) + 1,
                    UpdatedAt = DateTime.UtcNow, UpdatedBy = s.KeyOf(ctx).CreatedBy.Email,
                };
                return Ok(RoomDto(fn), created ? 201 : 200);
            }
        });

        app.MapDelete("/api/v1/functions/{id}/room-config", (string id, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var fn = GameServer(s, ctx, id);
                if (fn.RoomConfig is null)
                    throw new DomainException(404, "room_config_not_found", "Room configuration not found", $"'{fn.Slug}' has no room configuration.");
                fn.RoomConfig = null;
                return Results.NoContent();
            }
        });

        // -- world maps (game servers) ------------------------------------------------------

        app.MapGet("/api/v1/world-maps", (HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var env = s.EnvOf(ctx);
                return Ok(new { data = s.Functions.Where(f => f.Env == env && f.WorldMap is not null).Select(MapDto).ToArray() });
            }
        });

        app.MapGet("/api/v1/functions/{id}/world-map", (string id, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var fn = s.FunctionById(s.EnvOf(ctx), id);
                return fn.WorldMap is null ? throw DomainException.NotFound("World map") : Ok(MapDto(fn));
            }
        });

        app.MapPut("/api/v1/functions/{id}/world-map", async (string id, HttpContext ctx) =>
        {
            var request = await Body<WorldMapPutRequest>(ctx.Request);
            lock (s.Gate)
            {
                var env = s.EnvOf(ctx);
                var fn = s.FunctionById(env, id);
                if (fn.Kind != "game_server")
                    throw DomainException.Validation(new Dictionary<string, string[]>
                    {
                        ["function_id"] = [$"'{id}' is not a live game_server of this project in env '{env}'; a world map belongs to a game server."],
                    });
                var canonical = WorldMapManifest.Normalize(request);
                if (fn.WorldMap is not null && fn.WorldMap.Map.ContentHash == canonical.ContentHash)
                    return Ok(MapDto(fn));
                fn.WorldMap = new WorldMapRevision
                {
                    Map = canonical, Revision = (fn.WorldMap?.Revision ?? 0) + 1, UploadedAt = DateTime.UtcNow,
                    UploadedBy = s.KeyOf(ctx).CreatedBy.Email,
                };
                return Ok(MapDto(fn), 201);
            }
        });

        app.MapDelete("/api/v1/functions/{id}/world-map", (string id, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var fn = s.FunctionById(s.EnvOf(ctx), id);
                if (fn.WorldMap is null) throw DomainException.NotFound("World map");
                fn.WorldMap = null;
                return Results.NoContent();
            }
        });
    }

    // -- helpers -------------------------------------------------------------------------------

    private static DomainException NotFound(string slug, string env)
        => new(404, "function_not_found", "Function not found", $"no function '{slug}' in env '{env}'.");

    private static DomainException Invalid(string detail) => new(422, "invalid_manifest", "Invalid manifest", detail);

    private static string? NullIfEmpty(string v) => v.Length == 0 ? null : v;

    private static string? LanguageOf(string? runtime) => runtime switch
    {
        null => null,
        _ when runtime.StartsWith("dotnet", StringComparison.Ordinal) => "csharp",
        _ when runtime.StartsWith("nodejs", StringComparison.Ordinal) => "node",
        _ when runtime.StartsWith("python", StringComparison.Ordinal) => "python",
        _ when runtime.StartsWith("go", StringComparison.Ordinal) => "go",
        _ => null,
    };

    private static Scaling ScalingOf(ScalingSpec spec) => new()
    {
        Policy = spec.Policy, DesiredReplicas = spec.DesiredReplicas, MinReplicas = spec.MinReplicas ?? 0, MaxReplicas = spec.MaxReplicas ?? spec.DesiredReplicas,
    };

    private static string BaseUrl(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

    private static string RuntimeUrl(HttpContext ctx, string env, string slug) => $"{BaseUrl(ctx)}/run/{env}/{slug}";

    /// <summary>Opens the tar.gz and checks its platform.json the way the platform's build does.</summary>
    private static (string? Problem, PlatformManifest? Manifest, int Files) Inspect(byte[] bundle, string kind)
    {
        string? manifestJson = null;
        var files = 0;
        try
        {
            using var tar = new TarReader(new GZipStream(new MemoryStream(bundle), CompressionMode.Decompress));
            while (tar.GetNextEntry() is { } entry)
            {
                if (entry.EntryType is not (TarEntryType.RegularFile or TarEntryType.V7RegularFile)) continue;
                files++;
                if (entry.Name.TrimStart('.', '/') == PlatformManifestReader.Filename && entry.DataStream is not null)
                    manifestJson = new StreamReader(entry.DataStream, Encoding.UTF8).ReadToEnd();
            }
        }
        catch (Exception e) when (e is InvalidDataException or FormatException or EndOfStreamException)
        {
            return ("the bundle is not a readable tar.gz: " + e.Message, null, files);
        }
        if (manifestJson is null)
            return ($"the bundle holds no {PlatformManifestReader.Filename} at its root.", null, files);
        try
        {
            var manifest = PlatformManifestReader.Parse(manifestJson);
            return manifest.Kind != kind
                ? ($"{PlatformManifestReader.Filename} declares kind '{manifest.Kind}', but the deploy was for '{kind}'.", manifest, files)
                : (null, manifest, files);
        }
        catch (ManifestValidationException e)
        {
            return (e.Message, null, files);
        }
    }

    /// <summary>One phase further: queued → building → deploying → deployed, or failed when the bundle is bad.</summary>
    private static void Advance(StandInState s, HttpContext ctx, Deploy d)
    {
        var fn = s.Functions.FirstOrDefault(f => f.Id == d.FunctionId);
        // A finished deploy stays as it ended: a later look moves nothing, not even its time.
        if (d.Phase is "deployed" or "failed") return;
        d.UpdatedAt = DateTime.UtcNow;
        switch (d.Phase)
        {
            case "queued":
                d.Phase = "building";
                d.BuildStatus = "working";
                d.Message = $"building {d.BundleFiles} file(s)";
                break;
            case "building" when d.BundleProblem is not null:
                d.Phase = "failed";
                d.Status = "failed";
                d.BuildStatus = "failure";
                d.Message = d.BuildError = d.BundleProblem;
                d.FinishedAt = DateTime.UtcNow;
                if (fn is null) break;
                fn.DeployStatus = fn.LiveDeployId is null ? "failed" : "deployed";
                s.Log(fn, $"deployment {d.Id} failed: {d.BundleProblem}", "error");
                break;
            case "building":
                d.Phase = "deploying";
                d.BuildStatus = "success";
                d.Message = "starting replicas";
                d.ImageTag = $"{s.Repository}/{d.Slug}:{d.ShortSha}";
                break;
            case "deploying" when fn is not null:
                var m = d.Manifest!;
                fn.Language = m.Language;
                fn.Description = m.Description;
                fn.Secrets = [.. m.Secrets ?? []];
                fn.EnvVars = m.Env?.ToDictionary() ?? [];
                fn.Scaling = ScalingOf(PlatformScaleDefaults.Resolve(m.Scaling, fn.Kind));
                d.RuntimeUrl = RuntimeUrl(ctx, d.Env, d.Slug);
                d.PublicUrl = BaseUrl(ctx) + (d.Kind == "cloud_function" ? "/fn/" : "/games/") + d.Slug;
                d.Message = "live";
                s.GoLive(fn, d);
                break;
        }
    }

    /// <summary>A new deploy of an earlier deploy's artifact, live at once.</summary>
    private static Deploy Republish(StandInState s, Fn fn, Deploy from, string what)
    {
        var d = new Deploy
        {
            Id = StandInState.NewId("dep"), Env = fn.Env, FunctionId = fn.Id, Slug = fn.Slug, Kind = fn.Kind, Sha = from.Sha,
            Manifest = from.Manifest, BundleFiles = from.BundleFiles, ImageTag = from.ImageTag, RuntimeUrl = from.RuntimeUrl,
            PublicUrl = from.PublicUrl, Message = what,
        };
        s.Deploys.Add(d);
        s.Log(fn, what);
        s.GoLive(fn, d);
        return d;
    }

    private static Deploy DeployIn(StandInState s, HttpContext ctx, string id)
    {
        var env = s.EnvOf(ctx);
        return s.Deploys.FirstOrDefault(d => d.Id == id && d.Env == env)
               ?? throw new DomainException(404, "deployment_not_found", "Deployment not found", $"no deployment '{id}' in env '{env}'.");
    }

    private static DeploymentInfo Info(StandInState s, HttpContext ctx, Deploy d)
        => new(d.Id, s.ProjectId, d.Slug, d.Kind, d.Phase, d.Message, d.RuntimeUrl, d.PublicUrl, d.ImageTag, d.StartedAt, d.UpdatedAt, d.Tag, d.Env);

    private static DeployRow Row(Deploy d) => new(d.Id, d.Sha, d.ShortSha, d.Status, d.BuildStatus, d.BuildError, d.StartedAt, d.FinishedAt,
        d.Status is "live" or "archived" ? [d.Slug] : [], d.Status == "failed" ? [d.Slug] : []);

    private static IResult Toggle(StandInState s, HttpContext ctx, string id, bool enabled)
    {
        lock (s.Gate)
        {
            var fn = s.FunctionById(s.EnvOf(ctx), id);
            fn.Enabled = enabled;
            fn.UpdatedAt = DateTime.UtcNow;
            s.Log(fn, enabled ? "enabled" : "disabled");
            return Ok(Ops(fn));
        }
    }

    private static OpsRow Ops(Fn fn) => new(fn.Id, fn.Slug, fn.Enabled ? "enabled" : "disabled",
        new ScalingSpecDto(fn.Scaling.Policy, fn.Scaling.DesiredReplicas, fn.Scaling.MinReplicas, fn.Scaling.MaxReplicas));

    private static (Fn, Replica) ReplicaIn(StandInState s, HttpContext ctx, string id)
    {
        var env = s.EnvOf(ctx);
        foreach (var fn in s.Functions.Where(f => f.Env == env))
            if (fn.Replicas.FirstOrDefault(r => r.Id == id) is { } r)
                return (fn, r);
        throw new DomainException(404, "replica_not_found", "Replica not found", $"no replica '{id}' in env '{env}'.");
    }

    private static ReplicaRow ReplicaRowOf(Replica r) => new(r.Id, r.FunctionId, r.DeployId, r.Region, r.Status, r.StartedAt, 0);

    private static Fn GameServer(StandInState s, HttpContext ctx, string id)
    {
        var fn = s.FunctionById(s.EnvOf(ctx), id);
        return fn.Kind == "game_server" ? fn
            : throw new DomainException(422, "not_a_game_server", "Not a game server", $"'{fn.Slug}' is a {fn.Kind}; room configuration belongs to a game server.");
    }

    private static RoomConfigurationDto RoomDto(Fn fn)
    {
        var c = fn.RoomConfig!;
        return new RoomConfigurationDto(fn.Id, fn.Slug, c.Capacity, c.ReservationTtlSeconds, c.RoomLifetimeSeconds,
            c.RoomIdleTimeoutSeconds, c.MaxRooms, c.Version, c.UpdatedAt, c.UpdatedBy);
    }

    private static WorldMapDto MapDto(Fn fn)
    {
        var w = fn.WorldMap!;
        return new WorldMapDto(fn.Id, fn.Slug, fn.Env, w.Revision, w.Map.ContentHash, w.UploadedAt, w.UploadedBy,
            w.Map.Chunks.Select(c => new WorldChunkDto(c.Id, c.Neighbours)).ToList(),
            // Nothing runs here, so no server holds a room: every group is vacant.
            w.Map.Servers.Select(g => new WorldServerDto(g.Id, g.Chunks, g.Pop, "vacant", null, null)).ToList());
    }
}
