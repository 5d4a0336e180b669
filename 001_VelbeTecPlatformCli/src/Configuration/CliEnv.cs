using System.Text.RegularExpressions;

namespace VelbeTec.Platform.Cli.Configuration;

/// <summary>Resolving the target environment of a command.</summary>
public static partial class CliEnv
{
    /// <summary>
    /// A lowercase letter, then 1 to 40 of a-z, 0-9 or hyphen, so 2 to 41 characters in all: "dev"
    /// passes and "d" does not.
    /// </summary>
    [GeneratedRegex("^[a-z][a-z0-9\\-]{1,40}$")]
    private static partial Regex NamePattern();

    /// <summary>
    /// Resolve a command's target environment: the session's env unless <paramref name="flag"/>
    /// names one (lowercased). Returns (env, null) or (null, error message). The session decides
    /// what the caller holds; the flag only restates it — a different env is refused up front
    /// instead of surfacing as a platform-side 401.
    /// </summary>
    public static (string? Env, string? Error) Resolve(CliConfig cfg, string? flag)
    {
        var sessionEnv = cfg.Env?.Trim();
        if (string.IsNullOrWhiteSpace(flag))
        {
            return string.IsNullOrWhiteSpace(sessionEnv)
                ? (
                    null,
                    "no env on this session — run 'velbetec login' again, or pass --env <env-name>."
                )
                : (sessionEnv, null);
        }
        // Lowercased before matching, so "--env PROD" is checked as "prod".
        var env = flag.Trim().ToLowerInvariant();
        if (!NamePattern().IsMatch(env))
        {
            return (
                null,
                "--env must be an env name of the project (e.g. dev, prod, or a created env)."
            );
        }
        // A session without an env accepts any valid flag. Otherwise the flag must equal the
        // session's env, ignoring case.
        if (
            !string.IsNullOrWhiteSpace(sessionEnv)
            && !string.Equals(sessionEnv, env, StringComparison.OrdinalIgnoreCase)
        )
        {
            return (null, $"session is env={sessionEnv}; re-login with a {env} key or drop --env={env}.");
        }
        return (env, null);
    }
}
