// Stand-in for the platform API: project-wide surfaces. Function secrets per env, the schema overview
// (read from a file shipped beside the program), server images with a tiny registry of its own, and
// machine pools whose machines take a new image version one per poll.
//
// The registry, on this same address, for the docker stand-in:
//   GET /v2/  with basic auth (a credential from POST /api/v1/server-images:credentials) → 200, else 401;
//   PUT /v2/{repository}/{image}/manifests/{tag}  with basic auth and the JSON body
//       {"digest": "sha256:...", "architecture": "amd64"} records the push → 201 (Docker-Content-Digest header).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.FunctionBuild;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Provisioning;
using static VelbeTec.Platform.Stubs.PlatformApi.PlatformApiStandIn;

namespace VelbeTec.Platform.Stubs.PlatformApi;

/// <summary>
/// Serves per-env function secrets, the schema file, registry credentials and image tags, and
/// machine pools from the shared StandInState, each handler taking s.Gate so the lists are read and
/// changed one request at a time. The env comes from s.EnvOf for each request, and a pool's
/// machines catch up with a new image version one per GET of that pool, so a polling client sees it
/// roll.
/// </summary>
public static class ProjectEndpoints
{
    private sealed record SecretRow(string Id, string Name, string Env, DateTime? LastSetAt, string[] InUseBy);

    private sealed record CredentialsRow(string Registry, string Repository, string Username, string Secret, DateTime ExpiresAt);

    private sealed record TagRow(string Tag, string Digest, string Architecture, string[] InUseBy);

    private sealed record ImageRow(string Name, TagRow[] Tags);

    private sealed record ImagesRow(string Registry, string Repository, ImageRow[] Images);

    private sealed record PoolRow(string ExecutorSlug, string Pop, int DesiredSize, int RoomsPerMachine, string ImageVersion,
        string Phase, int Version, int ProcessesOnOlderVersion, DateTimeOffset UpdatedAt);

    private sealed record MachineRow(string Id, string State, string ImageVersion, string? LastError);

    private sealed record PushBody(string? Digest, string? Architecture);

    public static void Map(WebApplication app, StandInState s)
    {
        // -- function secrets, per env: values go in, never out ----------------------------

        app.MapGet("/api/v1/function-secrets", (HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var env = s.EnvOf(ctx);
                return Ok(new { data = s.Secrets.Where(x => x.Env == env).Select(x => Row(s, x)).ToArray() });
            }
        });

        app.MapPost("/api/v1/function-secrets", async (HttpContext ctx) =>
        {
            var b = await Body<CreateSecretRequest>(ctx.Request);
            lock (s.Gate)
            {
                var env = s.EnvOf(ctx);
                if (string.IsNullOrWhiteSpace(b.Name) || string.IsNullOrEmpty(b.Value))
                    throw DomainException.Validation(new Dictionary<string, string[]> { [string.IsNullOrWhiteSpace(b.Name) ? "name" : "value"] = ["required."] });
                PlatformManifestReader.ValidateDeclaredSecretNames([b.Name]);
                if (s.Secrets.Any(x => x.Env == env && x.Name == b.Name))
                    throw DomainException.Conflict("secret_exists", $"secret '{b.Name}' already exists in env '{env}'; set its value instead.");
                var secret = new Secret { Id = StandInState.NewId("sec"), Env = env, Name = b.Name, Value = b.Value, Description = b.Description };
                s.Secrets.Add(secret);
                return Ok(Row(s, secret), 201);
            }
        });

        app.MapPut("/api/v1/function-secrets/{id}", async (string id, HttpContext ctx) =>
        {
            var b = await Body<SetSecretValueRequest>(ctx.Request);
            lock (s.Gate)
            {
                var secret = SecretIn(s, ctx, id);
                if (string.IsNullOrEmpty(b.Value))
                    throw DomainException.Validation(new Dictionary<string, string[]> { ["value"] = ["required."] });
                secret.Value = b.Value;
                secret.Description = b.Description ?? secret.Description;
                secret.LastSetAt = DateTime.UtcNow;
                return Ok(Row(s, secret));
            }
        });

        app.MapDelete("/api/v1/function-secrets/{id}", (string id, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var secret = SecretIn(s, ctx, id);
                var users = s.SecretUsers(secret.Env, secret.Name).ToArray();
                if (users.Length > 0)
                    throw DomainException.Conflict("secret_in_use", $"secret '{secret.Name}' is declared by {string.Join(", ", users)}.");
                s.Secrets.Remove(secret);
                return Results.NoContent();
            }
        });

        // -- schema overview ---------------------------------------------------------------

        app.MapGet("/api/v1/schema", (HttpContext ctx) =>
        {
            string env;
            lock (s.Gate) env = s.EnvOf(ctx);
            var path = s.SchemaFile.Replace("{env}", env, StringComparison.Ordinal);
            if (!File.Exists(path))
                throw DomainException.NotFound("Schema");
            using var doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
            return Ok(doc.RootElement.Clone());
        });

        // -- server images and their registry ------------------------------------------------

        app.MapPost("/api/v1/server-images:credentials", (HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                s.EnvOf(ctx);
                var credential = new RegistryCredential
                {
                    Username = "push-" + StandInState.Token(4), Secret = StandInState.Token(24), ExpiresAt = DateTime.UtcNow + s.RegistryCredentialLifetime,
                };
                s.RegistryCredentials.Add(credential);
                return Ok(new CredentialsRow(ctx.Request.Host.ToString(), s.Repository, credential.Username, credential.Secret, credential.ExpiresAt));
            }
        });

        app.MapGet("/api/v1/server-images", (HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                s.EnvOf(ctx);
                var images = s.Images.GroupBy(i => i.Name).OrderBy(g => g.Key, StringComparer.Ordinal)
                    .Select(g => new ImageRow(g.Key, g.OrderByDescending(t => t.PushedAt)
                        .Select(t => new TagRow(t.Tag, t.Digest, t.Architecture, InUseBy(s, g.Key, t.Tag))).ToArray()))
                    .ToArray();
                return Ok(new ImagesRow(ctx.Request.Host.ToString(), s.Repository, images));
            }
        });

        app.MapGet("/v2/", (HttpContext ctx) =>
        {
            lock (s.Gate) return RegistryUser(s, ctx) ? Results.Ok(new { }) : RegistryRefusal(ctx);
        });

        // Unlike a Docker Registry v2 server, which also takes blob uploads under /blobs/uploads/
        // and a full image manifest, this route takes only manifest PUTs whose body holds just a
        // digest and an architecture; no blob route is mapped here, so pushes record a tag without
        // any layers.
        app.MapPut("/v2/{**path}", async (string path, HttpContext ctx) =>
        {
            using var buffer = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(buffer);
            var bytes = buffer.ToArray();
            lock (s.Gate)
            {
                if (!RegistryUser(s, ctx)) return RegistryRefusal(ctx);
                var at = path.LastIndexOf("/manifests/", StringComparison.Ordinal);
                var name = at < 0 ? "" : path[..at];
                var tag = at < 0 ? "" : path[(at + "/manifests/".Length)..];
                var slash = name.LastIndexOf('/');
                // A real registry answers an unknown repository with a NAME_UNKNOWN entry in an
                // errors array; here the 404 goes through the host's middleware as a problem+json
                // body with code name_unknown.
                if (tag.Length == 0 || slash < 0 || name[..slash] != s.Repository)
                    throw new DomainException(404, "name_unknown", "Repository not found",
                        $"push to {s.Repository}/<image>/manifests/<tag>; '{path}' is not in this project's repository.");
                var body = bytes.Length > 0 ? JsonSerializer.Deserialize<PushBody>(bytes, Json) : null;
                // Where a real registry answers MANIFEST_INVALID, a body without an architecture,
                // or with none at all, gives a 400 bad_request problem body.
                if (string.IsNullOrWhiteSpace(body?.Architecture))
                    throw DomainException.BadRequest("the manifest names no architecture.");
                // A registry computes the digest as the sha256 of the manifest bytes it received;
                // here a digest given in the body is kept as sent, and only a body without one is
                // hashed.
                var digest = body.Digest ?? "sha256:" + Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
                var image = name[(slash + 1)..];
                s.Images.RemoveAll(i => i.Name == image && i.Tag == tag);
                s.Images.Add(new ImageTag { Name = image, Tag = tag, Digest = digest, Architecture = body.Architecture });
                ctx.Response.Headers["Docker-Content-Digest"] = digest;
                return Results.Created($"/v2/{name}/manifests/{digest}", null);
            }
        });

        // -- machine pools: a PUT sets the version, each look moves one more machine to it ---

        app.MapGet("/api/v1/machine-pools/{slug}", (string slug, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var env = s.EnvOf(ctx);
                var pools = s.Pools.Where(p => p.Env == env && p.Slug == slug).ToList();
                foreach (var pool in pools)
                    if (pool.Machines.FirstOrDefault(m => m.ImageVersion != pool.ImageVersion) is { } behind)
                        behind.ImageVersion = pool.ImageVersion;
                return pools.Count == 0 ? Results.NoContent() : Ok(new { data = pools.Select(PoolRowOf).ToArray() });
            }
        });

        app.MapPut("/api/v1/machine-pools/{slug}/points/{pop}", async (string slug, string pop, HttpContext ctx) =>
        {
            var b = await Body<MachinePoolPutRequest>(ctx.Request);
            lock (s.Gate)
            {
                var env = s.EnvOf(ctx);
                var errors = new Dictionary<string, string[]>();
                if (b.DesiredSize < 0) errors["desired_size"] = [">= 0."];
                if (b.RoomsPerMachine < 1) errors["rooms_per_machine"] = [">= 1."];
                if (string.IsNullOrWhiteSpace(b.ImageVersion)) errors["image_version"] = ["required."];
                else if (!s.Images.Any(i => i.Name == slug && i.Tag == b.ImageVersion))
                    errors["image_version"] = [$"'{slug}:{b.ImageVersion}' is not in the project's registry; push it first."];
                if (errors.Count > 0) throw DomainException.Validation(errors);
                var pool = s.Pools.FirstOrDefault(p => p.Env == env && p.Slug == slug && p.Pop == pop);
                if (pool is null)
                {
                    pool = new Pool { Env = env, Slug = slug, Pop = pop, ImageVersion = b.ImageVersion! };
                    s.Pools.Add(pool);
                }
                pool.DesiredSize = b.DesiredSize;
                pool.RoomsPerMachine = b.RoomsPerMachine;
                pool.ImageVersion = b.ImageVersion!;
                pool.Version++;
                pool.UpdatedAt = DateTime.UtcNow;
                pool.Resize();
                return Ok(PoolRowOf(pool));
            }
        });

        app.MapGet("/api/v1/machine-pools/{slug}/points/{pop}/machines", (string slug, string pop, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var env = s.EnvOf(ctx);
                var pool = s.Pools.FirstOrDefault(p => p.Env == env && p.Slug == slug && p.Pop == pop) ?? throw DomainException.NotFound("Pool");
                return Ok(new { data = pool.Machines.Select(m => new MachineRow(m.Id, m.State, m.ImageVersion, null)).ToArray() });
            }
        });
    }

    private static SecretRow Row(StandInState s, Secret x) => new(x.Id, x.Name, x.Env, x.LastSetAt, [.. s.SecretUsers(x.Env, x.Name)]);

    private static Secret SecretIn(StandInState s, HttpContext ctx, string id)
    {
        var env = s.EnvOf(ctx);
        return s.Secrets.FirstOrDefault(x => x.Id == id && x.Env == env)
               ?? throw new DomainException(404, "secret_not_found", "Secret not found", $"no secret '{id}' in env '{env}'.");
    }

    /// <summary>The pools, and the machines, that run this tag: "env/pop".</summary>
    private static string[] InUseBy(StandInState s, string image, string tag)
        => [.. s.Pools.Where(p => p.Slug == image && (p.ImageVersion == tag || p.Machines.Any(m => m.ImageVersion == tag)))
            .Select(p => $"{p.Env}/{p.Pop}")];

    private static PoolRow PoolRowOf(Pool p) => new(p.Slug, p.Pop, p.DesiredSize, p.RoomsPerMachine, p.ImageVersion,
        p.OnOlderVersion > 0 ? "rolling" : "ready", p.Version, p.OnOlderVersion, p.UpdatedAt);

    /// <summary>True when the basic-auth pair is a registry credential that has not expired.</summary>
    private static bool RegistryUser(StandInState s, HttpContext ctx)
    {
        var header = ctx.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
        string pair;
        try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim())); }
        catch (FormatException) { return false; }
        var colon = pair.IndexOf(':');
        return colon > 0 && s.RegistryCredentials.Any(c =>
            c.Username == pair[..colon] && c.Secret == pair[(colon + 1)..] && c.ExpiresAt > DateTime.UtcNow);
    }

    private static IResult RegistryRefusal(HttpContext ctx)
    {
        ctx.Response.Headers.WWWAuthenticate = "Basic realm=\"velbetec\"";
        return Results.Json(new { errors = new[] { new { code = "UNAUTHORIZED", message = "authentication required" } } }, statusCode: 401);
    }
}
