// Stand-in for the platform API: its whole state, in memory. One org, one project, the envs dev and
// prod; keys, sessions, functions, deploys, secrets, images and machine pools as the endpoints made
// them. Every handler works under the one lock, Gate.
using System.Security.Cryptography;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Contract;
using VelbeTec.Platform.Application.FunctionBuild;
using VelbeTec.Platform.Application.WorldMaps;

namespace VelbeTec.Platform.Stubs.PlatformApi;

public sealed class StandInState
{
    public static readonly string[] Envs = ["dev", "prod"];

    public readonly object Gate = new();
    public readonly string OrgId = NewId("org");
    public readonly string ProjectId = NewId("prj");
    public string OrgSlug;
    public string ProjectSlug;
    public readonly string OrgName;
    public readonly string ProjectName;
    public readonly UserRefDto Operator;
    public readonly string Region;
    public readonly string SchemaFile;
    public readonly TimeSpan AccessTokenLifetime;
    public readonly TimeSpan RevokeGrace;
    public readonly TimeSpan RegistryCredentialLifetime;

    /// <summary>Old slug → the slug it redirects to and until when (org and project alike).</summary>
    public readonly Dictionary<string, (string NewSlug, DateTime? Until)> RenamedOrgs = new(StringComparer.Ordinal);
    public readonly Dictionary<string, (string NewSlug, DateTime? Until)> RenamedProjects = new(StringComparer.Ordinal);

    public readonly List<ApiKey> Keys = [];
    public readonly Dictionary<string, Session> SessionsByAccess = new(StringComparer.Ordinal);
    public readonly Dictionary<string, Session> SessionsByRefresh = new(StringComparer.Ordinal);
    public readonly Dictionary<string, ApiKeyWithSecret> Idempotent = new(StringComparer.Ordinal);
    public readonly List<Fn> Functions = [];
    public readonly List<Deploy> Deploys = [];
    public readonly List<Secret> Secrets = [];
    public readonly List<ImageTag> Images = [];
    public readonly List<RegistryCredential> RegistryCredentials = [];
    public readonly List<Pool> Pools = [];

    public StandInState(IConfiguration config)
    {
        var c = config.GetSection("StandIn");
        OrgSlug = c["OrgSlug"] ?? "studio";
        ProjectSlug = c["ProjectSlug"] ?? "game";
        OrgName = c["OrgName"] ?? "Studio";
        ProjectName = c["ProjectName"] ?? "Game";
        var email = c["OperatorEmail"] ?? "operator@studio.example";
        Operator = new UserRefDto(NewId("usr"), email, email.Split('@')[0]);
        Region = c["Region"] ?? "local-1";
        SchemaFile = c["SchemaFile"] ?? Path.Combine(AppContext.BaseDirectory, "schema.json");
        AccessTokenLifetime = TimeSpan.FromSeconds(int.Parse(c["AccessTokenSeconds"] ?? "3600"));
        RevokeGrace = TimeSpan.FromSeconds(int.Parse(c["RevokeGraceSeconds"] ?? "600"));
        RegistryCredentialLifetime = TimeSpan.FromSeconds(int.Parse(c["RegistryCredentialSeconds"] ?? "3600"));

        if (!string.IsNullOrWhiteSpace(c["ApiKey"]))
            Keys.Add(KeyFromSettings(c["ApiKey"]!.Trim(), c["ApiKeyEnv"] ?? "dev"));

        // "arena@fra-1:2;lobby@ams-1" seeds a pool of that many machines (default 1) in every env.
        foreach (var entry in (c["Pools"] ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var (slugPop, count) = entry.Contains(':') ? (entry[..entry.IndexOf(':')], int.Parse(entry[(entry.IndexOf(':') + 1)..])) : (entry, 1);
            var parts = slugPop.Split('@', 2);
            foreach (var env in Envs)
            {
                var pool = new Pool { Env = env, Slug = parts[0], Pop = parts.Length > 1 ? parts[1] : "local-1", DesiredSize = count, RoomsPerMachine = 1, ImageVersion = "initial", Version = 1, UpdatedAt = DateTime.UtcNow };
                pool.Resize();
                Pools.Add(pool);
            }
        }
    }

    private ApiKey KeyFromSettings(string secret, string env) => new()
    {
        Id = NewId("key"), Name = "key from settings", Type = secret.StartsWith("pk_", StringComparison.Ordinal) ? "client" : "server",
        Env = env, Secret = secret, CreatedAt = DateTime.UtcNow, CreatedBy = Operator,
    };

    public static string NewId(string prefix) => prefix + "_" + Token(6);

    public static string Token(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

    public string Repository => OrgSlug + "/" + ProjectSlug;

    // -- sessions ----------------------------------------------------------------------------

    public Session Open(ApiKey key)
    {
        var s = new Session { KeyId = key.Id, Env = key.Env };
        Renew(s);
        return s;
    }

    /// <summary>Gives the session a fresh token pair; the old pair stops working.</summary>
    public void Renew(Session s)
    {
        if (s.Access is not null) SessionsByAccess.Remove(s.Access);
        if (s.Refresh is not null) SessionsByRefresh.Remove(s.Refresh);
        s.Access = "vat_" + Token(24);
        s.Refresh = "vrt_" + Token(24);
        s.IssuedAt = DateTime.UtcNow;
        s.AccessExpires = s.IssuedAt + AccessTokenLifetime;
        SessionsByAccess[s.Access] = s;
        SessionsByRefresh[s.Refresh] = s;
    }

    /// <summary>The key behind a secret, when it still works.</summary>
    public ApiKey? LiveKey(string secret) => Keys.FirstOrDefault(k => k.Secret == secret && k.Status(DateTime.UtcNow) == "active");

    /// <summary>Checks the bearer access token of an /api/v1 call (401 otherwise) and the project slug header.</summary>
    public void Authenticate(HttpContext ctx)
    {
        var header = ctx.Request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : "";
        lock (Gate)
        {
            if (!SessionsByAccess.TryGetValue(token, out var session))
                throw DomainException.Unauthenticated("no live access token; log in or refresh the session.");
            if (session.AccessExpires <= DateTime.UtcNow)
                throw DomainException.Unauthenticated("the access token has expired; refresh the session.");
            var key = Keys.FirstOrDefault(k => k.Id == session.KeyId);
            if (key is null || key.Status(DateTime.UtcNow) != "active")
                throw DomainException.Unauthenticated("the key behind this session is revoked or rotated.");
            ctx.Items["session"] = session;

            var projectSlug = ctx.Request.Headers["X-Project-Slug"].FirstOrDefault();
            if (projectSlug is not null && projectSlug != ProjectSlug)
            {
                if (!RenamedProjects.TryGetValue(projectSlug, out var renamed))
                    throw DomainException.Forbidden($"the session has no access to the requested project '{projectSlug}'.");
                if (renamed.Until is null || renamed.Until < DateTime.UtcNow)
                    throw DomainException.SlugNoLongerResolves(projectSlug, null);
                ctx.Response.Headers["X-Slug-Redirected"] = ProjectSlug;
            }
        }
    }

    public Session SessionOf(HttpContext ctx) => (Session)ctx.Items["session"]!;

    public ApiKey KeyOf(HttpContext ctx) => Keys.First(k => k.Id == SessionOf(ctx).KeyId);

    /// <summary>The env a call works in: its X-Env header, else the session's; only the session's env is linked.</summary>
    public string EnvOf(HttpContext ctx)
    {
        var session = SessionOf(ctx);
        var env = ctx.Request.Headers["X-Env"].FirstOrDefault() ?? session.Env;
        if (!string.Equals(env, session.Env, StringComparison.Ordinal))
            throw new DomainException(403, "env_not_linked", "Env not linked",
                $"env '{env}' is not linked to this session, which works in env '{session.Env}'.");
        return env;
    }

    // -- functions ---------------------------------------------------------------------------

    public Fn FunctionById(string env, string id)
        => Functions.FirstOrDefault(f => f.Env == env && f.Id == id)
           ?? throw new DomainException(404, "function_not_found", "Function not found", $"no function '{id}' in env '{env}'.");

    public Fn? FunctionBySlug(string env, string slug) => Functions.FirstOrDefault(f => f.Env == env && f.Slug == slug);

    public void Log(Fn fn, string msg, string level = "info", string replica = "", string? data = null)
        => fn.Logs.Add(new LogLine(DateTime.UtcNow, level, replica, msg, Token(8), data, Region));

    /// <summary>Makes the live deploy the function's: the previous one archived, replicas anew.</summary>
    public void GoLive(Fn fn, Deploy deploy)
    {
        foreach (var d in Deploys.Where(d => d.FunctionId == fn.Id && d.Status == "live"))
            d.Status = "archived";
        deploy.Status = "live";
        deploy.Phase = "deployed";
        deploy.BuildStatus = "success";
        deploy.FinishedAt = deploy.UpdatedAt = DateTime.UtcNow;
        fn.LiveDeployId = deploy.Id;
        fn.DeployStatus = "deployed";
        fn.UpdatedAt = DateTime.UtcNow;
        fn.Replicas.Clear();
        FollowScaling(fn);
        Log(fn, $"deployed {deploy.Id} ({deploy.ShortSha})");
    }

    /// <summary>Running replicas follow the desired count of a deployed function.</summary>
    public void FollowScaling(Fn fn)
    {
        if (fn.LiveDeployId is null) return;
        var want = fn.Scaling.Policy == "manual" ? fn.Scaling.DesiredReplicas : Math.Max(fn.Scaling.MinReplicas, fn.Scaling.DesiredReplicas);
        var running = fn.Replicas.Where(r => r.Status is "running" or "restarting").ToList();
        for (var i = running.Count; i < want; i++)
            fn.Replicas.Add(new Replica { Id = NewId("rep"), FunctionId = fn.Id, DeployId = fn.LiveDeployId, Region = Region, Status = "running", StartedAt = DateTime.UtcNow });
        foreach (var extra in running.Skip(want))
            fn.Replicas.Remove(extra);
    }

    public IEnumerable<string> SecretUsers(string env, string name)
        => Functions.Where(f => f.Env == env && f.Secrets.Contains(name)).Select(f => f.Slug).Order(StringComparer.Ordinal);
}

public sealed class ApiKey
{
    public required string Id;
    public required string Name;
    public required string Type;
    public required string Env;
    public required string Secret;
    public required DateTime CreatedAt;
    public required UserRefDto CreatedBy;
    public DateTime? LastUsedAt;
    public DateTime? RevokeAt;
    public UserRefDto? RevokedBy;

    public string Prefix => Secret.Length > 12 ? Secret[..12] : Secret;

    /// <summary>active, pending_revoke until the grace has passed, then revoked.</summary>
    public string Status(DateTime now) => RevokeAt is null ? "active" : RevokeAt > now ? "pending_revoke" : "revoked";
}

public sealed record ApiKeyWithSecret(string KeyId, string Secret);

public sealed class Session
{
    public required string KeyId;
    public required string Env;
    public string? Access;
    public string? Refresh;
    public DateTime IssuedAt;
    public DateTime AccessExpires;
}

public sealed class Scaling
{
    public string Policy = "auto";
    public int DesiredReplicas;
    public int MinReplicas;
    public int MaxReplicas;
}

public sealed class Fn
{
    public required string Id;
    public required string Env;
    public required string Name;
    public required string Slug;
    public required string Kind;
    public string? Runtime;
    public string Language = "";
    public string? Description;
    public List<string> Secrets = [];
    public Dictionary<string, string> EnvVars = [];
    public string? HostingMode;
    public string? ExecutorRun;
    public string DeployStatus = "pending";
    public bool Enabled = true;
    public Scaling Scaling = new();
    public DateTime CreatedAt = DateTime.UtcNow;
    public DateTime UpdatedAt = DateTime.UtcNow;
    public string? LiveDeployId;
    public readonly List<Replica> Replicas = [];
    public readonly List<LogLine> Logs = [];
    public RoomConfig? RoomConfig;
    public WorldMapRevision? WorldMap;
}

public sealed class Deploy
{
    public required string Id;
    public required string Env;
    public required string FunctionId;
    public required string Slug;
    public required string Kind;
    public required string Sha;
    public string ShortSha => Sha.Length > 7 ? Sha[..7] : Sha;
    public string Phase = "queued";
    public string Message = "queued";
    public string Status = "building";
    public string BuildStatus = "queued";
    public string? BuildError;
    public DateTime StartedAt = DateTime.UtcNow;
    public DateTime UpdatedAt = DateTime.UtcNow;
    public DateTime? FinishedAt;
    public string? Tag;
    public string? ImageTag;
    public string? RuntimeUrl;
    public string? PublicUrl;
    /// <summary>Set at upload: why the bundle fails, or the manifest it carries.</summary>
    public string? BundleProblem;
    public PlatformManifest? Manifest;
    public int BundleFiles;
}

public sealed class Replica
{
    public required string Id;
    public required string FunctionId;
    public required string DeployId;
    public required string Region;
    public required string Status;
    public DateTime? StartedAt;
}

public sealed record LogLine(DateTime Ts, string Level, string Replica, string Msg, string TraceId, string? Data, string? Region);

public sealed class RoomConfig
{
    public int Capacity;
    public int ReservationTtlSeconds;
    public int RoomLifetimeSeconds;
    public int? RoomIdleTimeoutSeconds;
    public int MaxRooms;
    public int Version;
    public DateTime UpdatedAt;
    public required string UpdatedBy;
}

public sealed class WorldMapRevision
{
    public required CanonicalWorldMap Map;
    public int Revision;
    public DateTime UploadedAt;
    public required string UploadedBy;
}

public sealed class Secret
{
    public required string Id;
    public required string Env;
    public required string Name;
    public required string Value;
    public string? Description;
    public DateTime LastSetAt = DateTime.UtcNow;
}

public sealed class ImageTag
{
    public required string Name;
    public required string Tag;
    public required string Digest;
    public required string Architecture;
    public DateTime PushedAt = DateTime.UtcNow;
}

public sealed class RegistryCredential
{
    public required string Username;
    public required string Secret;
    public DateTime ExpiresAt;
}

public sealed class Pool
{
    public required string Env;
    public required string Slug;
    public required string Pop;
    public int DesiredSize;
    public int RoomsPerMachine;
    public required string ImageVersion;
    public int Version;
    public DateTime UpdatedAt;
    public readonly List<Machine> Machines = [];

    public int OnOlderVersion => Machines.Count(m => m.ImageVersion != ImageVersion);

    /// <summary>Adds machines on the pool's version, or drops the last ones, to the desired size.</summary>
    public void Resize()
    {
        while (Machines.Count < DesiredSize)
            Machines.Add(new Machine { Id = StandInState.NewId("mch"), ImageVersion = ImageVersion });
        if (Machines.Count > DesiredSize)
            Machines.RemoveRange(DesiredSize, Machines.Count - DesiredSize);
    }
}

public sealed class Machine
{
    public required string Id;
    public required string ImageVersion;
    public string State = "running";
}
