// Stand-in for the platform API: sessions (key exchange, refresh, me), public slug regeneration and
// API keys. Answers in the Application's own DTOs, snake_case on the wire.
using System.Text.Json;
using System.Text.RegularExpressions;
using VelbeTec.Platform.Application.ApiKeys;
using VelbeTec.Platform.Application.Auth;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Contract;
using VelbeTec.Platform.Application.Projects;
using static VelbeTec.Platform.Stubs.PlatformApi.PlatformApiStandIn;

namespace VelbeTec.Platform.Stubs.PlatformApi;

public static partial class AuthEndpoints
{
    public static object PageOf<T>(IReadOnlyList<T> data) => new Page<T>(data, null, null, data.Count);

    public static void Map(WebApplication app, StandInState s)
    {
        // The key travels as the bearer; a client (pk_) key cannot open a CLI session.
        app.MapPost("/api/v1/auth/cli", (HttpContext ctx) =>
        {
            var header = ctx.Request.Headers.Authorization.ToString();
            var secret = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : "";
            lock (s.Gate)
            {
                var key = s.LiveKey(secret) ?? throw new DomainException(401, "invalid_key", "Invalid key",
                    "this platform knows no live key with that secret.");
                if (key.Type != "server")
                    throw new DomainException(403, "client_key_refused", "Client key refused",
                        "a client (pk_) key cannot sign in the CLI; use a server (sk_) key.");
                key.LastUsedAt = DateTime.UtcNow;
                var session = s.Open(key);
                return Ok(new CliSessionDto(s.OrgId, s.OrgSlug, s.OrgName, s.ProjectId, s.ProjectSlug, s.ProjectName,
                    session.Env, session.Access!, (int)s.AccessTokenLifetime.TotalSeconds, session.Refresh!, session.IssuedAt));
            }
        });

        app.MapPost("/api/v1/auth/refresh", async (HttpContext ctx) =>
        {
            using var body = await JsonDocument.ParseAsync(ctx.Request.Body);
            var token = body.RootElement.EnumerateObject()
                .FirstOrDefault(p => p.Name is "refresh_token" or "refreshToken" or "RefreshToken").Value;
            var refresh = token.ValueKind == JsonValueKind.String ? token.GetString()! : "";
            lock (s.Gate)
            {
                if (!s.SessionsByRefresh.TryGetValue(refresh, out var session))
                    throw new DomainException(401, "invalid_refresh_token", "Invalid refresh token",
                        "the refresh token is unknown or already used; log in again.");
                if (s.Keys.FirstOrDefault(k => k.Id == session.KeyId)?.Status(DateTime.UtcNow) != "active")
                    throw new DomainException(401, "invalid_refresh_token", "Invalid refresh token",
                        "the key behind this session is revoked or rotated; log in again.");
                s.Renew(session);
                return Ok(new TokenPairDto(session.Access!, (int)s.AccessTokenLifetime.TotalSeconds, "Bearer",
                    session.Refresh!, session.IssuedAt));
            }
        });

        app.MapGet("/api/v1/me", () =>
        {
            lock (s.Gate) return Ok(new MeDto(s.OrgSlug, s.OrgName, s.ProjectSlug, s.ProjectName));
        });

        app.MapPost("/api/v1/orgs/{org}:regenerate-slug", async (string org, HttpContext ctx) =>
        {
            var body = await Body<SlugRegenerateRequest>(ctx.Request);
            lock (s.Gate)
            {
                Resolve(s.RenamedOrgs, s.OrgSlug, org, "Organization");
                var (until, newSlug) = Regenerate(s.OrgSlug, body);
                var old = s.OrgSlug;
                s.RenamedOrgs[old] = (newSlug, until);
                s.OrgSlug = newSlug;
                return Ok(new SlugRegenerateResult(old, newSlug, until, false, Surfaces(s)));
            }
        });

        app.MapPost("/api/v1/orgs/{org}/projects/{project}:regenerate-slug", async (string org, string project, HttpContext ctx) =>
        {
            var body = await Body<SlugRegenerateRequest>(ctx.Request);
            lock (s.Gate)
            {
                Resolve(s.RenamedOrgs, s.OrgSlug, org, "Organization");
                Resolve(s.RenamedProjects, s.ProjectSlug, project, "Project");
                var (until, newSlug) = Regenerate(s.ProjectSlug, body);
                var old = s.ProjectSlug;
                s.RenamedProjects[old] = (newSlug, until);
                s.ProjectSlug = newSlug;
                return Ok(new SlugRegenerateResult(old, newSlug, until, false, Surfaces(s)));
            }
        });

        // -- API keys, per env --------------------------------------------------------------

        app.MapGet("/api/v1/api-keys", (HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var env = s.EnvOf(ctx);
                return Ok(PageOf(s.Keys.Where(k => k.Env == env).Select(Dto).ToList()));
            }
        });

        app.MapPost("/api/v1/api-keys", async (HttpContext ctx) =>
        {
            var body = await Body<ApiKeyCreateRequest>(ctx.Request);
            var idempotencyKey = ctx.Request.Headers["Idempotency-Key"].FirstOrDefault();
            lock (s.Gate)
            {
                var env = s.EnvOf(ctx);
                if (idempotencyKey is not null && s.Idempotent.TryGetValue(idempotencyKey, out var earlier))
                    return Ok(new ApiKeyWithSecretDto(Dto(s.Keys.First(k => k.Id == earlier.KeyId)), earlier.Secret));
                var type = body.Type switch { "server" or "sk" => "server", "client" or "pk" => "client", _ => null };
                var errors = new Dictionary<string, string[]>();
                if (string.IsNullOrWhiteSpace(body.Name)) errors["name"] = ["a key needs a name."];
                if (type is null) errors["type"] = ["type is server or client."];
                if (errors.Count > 0) throw DomainException.Validation(errors);
                var key = new ApiKey
                {
                    Id = StandInState.NewId("key"), Name = body.Name!.Trim(), Type = type!, Env = env,
                    Secret = NewSecret(type!, env), CreatedAt = DateTime.UtcNow, CreatedBy = s.KeyOf(ctx).CreatedBy,
                };
                s.Keys.Add(key);
                if (idempotencyKey is not null) s.Idempotent[idempotencyKey] = new ApiKeyWithSecret(key.Id, key.Secret);
                return Ok(new ApiKeyWithSecretDto(Dto(key), key.Secret), 201);
            }
        });

        app.MapPost("/api/v1/api-keys/{id}:revoke", (string id, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var key = KeyIn(s, ctx, id);
                if (key.Status(DateTime.UtcNow) != "active")
                    throw DomainException.Conflict("already_revoked", $"key '{id}' is already {key.Status(DateTime.UtcNow)}.");
                key.RevokeAt = DateTime.UtcNow + s.RevokeGrace;
                key.RevokedBy = s.KeyOf(ctx).CreatedBy;
                return Ok(Dto(key));
            }
        });

        app.MapPost("/api/v1/api-keys/{id}:undo-revoke", (string id, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var key = KeyIn(s, ctx, id);
                var status = key.Status(DateTime.UtcNow);
                if (status != "pending_revoke")
                    throw DomainException.Conflict(status == "revoked" ? "revoke_committed" : "not_pending_revoke",
                        $"key '{id}' is {status}; only a pending revoke can be undone.");
                key.RevokeAt = null;
                key.RevokedBy = null;
                return Ok(Dto(key));
            }
        });

        app.MapPost("/api/v1/api-keys/{id}:rotate", (string id, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var key = KeyIn(s, ctx, id);
                if (key.Status(DateTime.UtcNow) != "active")
                    throw DomainException.Conflict("key_revoked", $"key '{id}' is {key.Status(DateTime.UtcNow)} and cannot be rotated.");
                key.Secret = NewSecret(key.Type, key.Env);
                return Ok(new ApiKeyWithSecretDto(Dto(key), key.Secret));
            }
        });
    }

    private static ApiKey KeyIn(StandInState s, HttpContext ctx, string id)
    {
        var env = s.EnvOf(ctx);
        return s.Keys.FirstOrDefault(k => k.Id == id && k.Env == env)
               ?? throw new DomainException(404, "api_key_not_found", "API key not found", $"no key '{id}' in env '{env}'.");
    }

    private static ApiKeyDto Dto(ApiKey k)
    {
        var status = k.Status(DateTime.UtcNow);
        return new ApiKeyDto(k.Id, k.Name, k.Type, k.Env, k.Prefix, status, k.CreatedAt, k.CreatedBy, k.LastUsedAt,
            status == "revoked" ? k.RevokeAt : null, k.RevokedBy,
            status == "pending_revoke" ? new PendingStateDto("revoke", k.RevokeAt!.Value, $"/api/v1/api-keys/{k.Id}:undo-revoke") : null);
    }

    private static string NewSecret(string type, string env) => (type == "server" ? "sk_" : "pk_") + env + "_" + StandInState.Token(16);

    /// <summary>The current slug, or an old one still redirecting to it; otherwise 404.</summary>
    private static void Resolve(Dictionary<string, (string NewSlug, DateTime? Until)> renamed, string current, string asked, string what)
    {
        if (asked == current) return;
        if (renamed.TryGetValue(asked, out var r) && r.Until > DateTime.UtcNow) return;
        throw DomainException.NotFound(what);
    }

    private static (DateTime? Until, string NewSlug) Regenerate(string current, SlugRegenerateRequest body)
    {
        if (!string.Equals(body.Confirmation, current, StringComparison.Ordinal))
            throw new DomainException(422, "confirmation_mismatch", "Confirmation mismatch",
                $"confirmation must repeat the current slug '{current}'.",
                new Dictionary<string, string[]> { ["confirmation"] = [$"'{body.Confirmation}' is not the current slug."] });
        var days = body.RedirectWindowDays ?? 60;
        if (days is < 0 or > 180)
            throw DomainException.Validation(new Dictionary<string, string[]> { ["redirect_window_days"] = ["between 0 and 180."] });
        var stem = Suffix().Replace(current, "");
        return (days == 0 ? null : DateTime.UtcNow.AddDays(days), stem + "-" + StandInState.Token(2));
    }

    /// <summary>What carries the org and project slugs: console links and the image repository.</summary>
    private static string[] Surfaces(StandInState s)
        => s.Images.Count > 0 ? ["console_urls", "registry_repository"] : ["console_urls"];

    [GeneratedRegex("-[0-9a-f]{4}$")]
    private static partial Regex Suffix();
}
