using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Cli.Configuration;

/// <summary>Persisted CLI session at <c>~/.velbetec/config.json</c> (override: <c>VELBETEC_CONFIG_DIR</c>).</summary>
public sealed partial class CliConfig
{
    public const string DefaultApiUrl = "https://platform.dev.velbetec.example/";
    public const string ApiUrlEnvVar = "VELBETEC_API_URL";
    public const string ApiKeyEnvVar = "VELBETEC_API_KEY";
    public const string ConfigDirEnvVar = "VELBETEC_CONFIG_DIR";

    /// <summary>Assembly metadata key that carries a baked platform URL.</summary>
    public const string BakedApiUrlKey = "VelbeTecApiUrl";

    private const int ReplaceAttempts = 25;

    /// <summary>
    /// Web defaults give camelCase property names. Null fields are left out, so values removed by
    /// Clear disappear from the file.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
    public string? ApiUrl { get; set; }
    public string? OrgId { get; set; }
    public string? OrgSlug { get; set; }
    public string? OrgName { get; set; }
    public string? ProjectId { get; set; }
    public string? ProjectSlug { get; set; }
    public string? ProjectName { get; set; }

    /// <summary>The target environment of the session.</summary>
    public string? Env { get; set; }

    /// <summary>
    /// True when the session came from <c>VELBETEC_API_KEY</c> rather than the saved
    /// config: <see cref="Save"/> never writes it, so a CI run cannot clobber a developer's login.
    /// </summary>
    [JsonIgnore]
    public bool FromEnvironmentKey { get; init; }

    /// <summary>Where this session was read from — the <c>config show</c> source line.</summary>
    [JsonIgnore]
    public string SessionSource => FromEnvironmentKey ? ApiKeyEnvVar : ConfigPath;

    /// <summary>An explicitly-provided <c>VELBETEC_API_KEY</c>, or null.</summary>
    public static string? EnvironmentApiKey
    {
        get
        {
            // Whitespace-only counts as unset; the key is returned trimmed.
            var k = Environment.GetEnvironmentVariable(ApiKeyEnvVar);
            return string.IsNullOrWhiteSpace(k) ? null : k.Trim();
        }
    }

    /// <summary>Resolved config path. <c>VELBETEC_CONFIG_DIR</c> replaces the whole directory.</summary>
    public static string ConfigPath
    {
        get
        {
            var dir = Environment.GetEnvironmentVariable(ConfigDirEnvVar);
            if (!string.IsNullOrWhiteSpace(dir))
            {
                // A relative directory is resolved against the current working directory on every
                // read.
                return Path.Combine(Path.GetFullPath(dir.Trim()), "config.json");
            }
            // USERPROFILE is checked before HOME, and the framework's profile folder is the last
            // fallback.
            var home = Environment.GetEnvironmentVariable("USERPROFILE");
            if (string.IsNullOrWhiteSpace(home))
            {
                home = Environment.GetEnvironmentVariable("HOME");
            }
            if (string.IsNullOrWhiteSpace(home))
            {
                home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }
            return Path.Combine(home, ".velbetec", "config.json");
        }
    }

    public static CliConfig Load()
    {
        var path = ConfigPath;
        if (!File.Exists(path))
        {
            return new CliConfig();
        }
        try
        {
            // A file holding JSON null also yields an empty config.
            return JsonSerializer.Deserialize<CliConfig>(File.ReadAllText(path), JsonOptions) ?? new CliConfig();
        }
        catch
        {
            // A config that cannot be read or parsed counts as no session rather than failing
            // every command. The next Save overwrites it.
            return new CliConfig();
        }
    }

    public void Save()
    {
        if (FromEnvironmentKey)
        {
            return; // never persist an env-key session over the saved config
        }
        var path = ConfigPath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // The session goes to a uniquely named sibling file first, so a failed write never
        // truncates config.json itself. On any failure that file is removed if possible and the
        // original exception is rethrown.
        var tmp = $"{path}.{Guid.NewGuid():N}.tmp";
        try
        {
            File.WriteAllText(tmp, JsonSerializer.Serialize(this, JsonOptions));
            ReplaceWithRetry(tmp, path);
        }
        catch
        {
            try
            {
                File.Delete(tmp);
            }
            catch
            {
            }
            throw;
        }
    }

    public void Clear()
    {
        AccessToken = null;
        RefreshToken = null;
        OrgId = null;
        OrgSlug = null;
        OrgName = null;
        ProjectId = null;
        ProjectSlug = null;
        ProjectName = null;
        Env = null;
        // ApiUrl is cleared too, so a later resolution cannot fall back to the previous session's
        // platform. FromEnvironmentKey is init-only and keeps its value.
        ApiUrl = null;
    }

    /// <summary>Effective platform URL for HTTP clients.</summary>
    public string ResolvedApiUrl => ResolveApiUrl(ApiUrl);

    /// <summary>Where <see cref="ResolvedApiUrl"/> came from — the <c>config show</c> source line.</summary>
    public ApiUrlSource ResolvedApiUrlSource
    {
        get
        {
            ResolveApiUrl(ApiUrl, out var source);
            return source;
        }
    }

    public static string ResolveApiUrl(string? sessionApiUrl) => ResolveApiUrl(sessionApiUrl, out _);

    /// <summary>
    /// Precedence: <c>VELBETEC_API_URL</c> > the saved session's URL (<paramref name="sessionApiUrl"/>) > baked default.
    /// </summary>
    public static string ResolveApiUrl(string? sessionApiUrl, out ApiUrlSource source) =>
        ResolveApiUrl(null, sessionApiUrl, out source);

    public static string ResolveApiUrl(
        string? argumentApiUrl,
        string? sessionApiUrl,
        out ApiUrlSource source
    )
    {
        // Whitespace-only values count as absent at every step, so an empty variable falls through
        // to the next source.
        if (!string.IsNullOrWhiteSpace(argumentApiUrl))
        {
            source = ApiUrlSource.Argument;
            return Normalize(argumentApiUrl);
        }
        var env = Environment.GetEnvironmentVariable(ApiUrlEnvVar);
        if (!string.IsNullOrWhiteSpace(env))
        {
            source = ApiUrlSource.Environment;
            return Normalize(env);
        }
        if (!string.IsNullOrWhiteSpace(sessionApiUrl))
        {
            source = ApiUrlSource.Session;
            return Normalize(sessionApiUrl);
        }
        // Already normalized in ReadBakedApiUrl, so it is returned as is.
        source = ApiUrlSource.Baked;
        return BakedApiUrl;
    }

    /// <summary>The <c>config show</c> tag for an <see cref="ApiUrlSource"/>.</summary>
    public static string Label(ApiUrlSource source) =>
        source switch
        {
            ApiUrlSource.Argument => "argument",
            ApiUrlSource.Environment => "env",
            ApiUrlSource.Session => "session",
            _ => "baked",
        };

    private static string ReadBakedApiUrl()
    {
        var raw = typeof(CliConfig)
            .Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == BakedApiUrlKey)
            ?.Value;
        // An empty or absent metadata value falls back to DefaultApiUrl.
        return Normalize(string.IsNullOrWhiteSpace(raw) ? DefaultApiUrl : raw);
    }

    /// <summary>True when <paramref name="url"/> is an absolute http(s) platform URL.</summary>
    public static bool IsPlatformUrl(string? url) =>
        Uri.TryCreate(url?.Trim(), UriKind.Absolute, out var u)
        && (u.Scheme == Uri.UriSchemeHttps || u.Scheme == Uri.UriSchemeHttp)
        && !string.IsNullOrEmpty(u.Host);

    private static string Normalize(string url) => url.Trim().TrimEnd('/') + "/";

    /// <summary>Public URL for <c>POST /fn/{slug}</c>.</summary>
    public string PublicFunctionUrl(string slug) => ResolvedApiUrl.TrimEnd('/') + "/fn/" + slug;

    /// <summary>The platform default, or the dedicated-platform URL this CLI was built for.</summary>
    public static string BakedApiUrl { get; } = ReadBakedApiUrl();
}
