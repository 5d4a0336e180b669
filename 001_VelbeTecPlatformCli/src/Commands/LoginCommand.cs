/*
 * Turns a platform key into a CLI session by posting it as a bearer token to /api/v1/auth/cli and
 * copying the returned identity and tokens into a CliConfig. CliSessionExchange holds the shared
 * steps. ExchangeAsync makes the request and turns refusals, unreachable hosts and empty sessions
 * into CliErrors with exit code 2, and Apply copies the session plus the URL used.
 * FromEnvironmentKeyAsync builds an unsaved config for runs driven by VELBETEC_API_KEY.
 * LoginCommand takes the key from its argument or a hidden prompt, clears the loaded config and
 * picks the URL from --platform, VELBETEC_API_URL or the baked default. It then exchanges, applies
 * and saves, and warns when environment variables will override the new session.
 */
using System.ComponentModel;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Configuration;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

/// <summary>Exchange a platform key for a session — shared by login and environment-key runs.</summary>
internal static class CliSessionExchange
{
    /// <summary>The hint shown when a login cannot work without naming the platform.</summary>
    public static readonly string PlatformHint = "`velbetec login --platform <url> <key>` (or VELBETEC_API_URL=<url>)";

    /// <summary>
    /// POST <c>/api/v1/auth/cli</c> with <paramref name="token"/> against <paramref name="apiUrl"/>,
    /// translating the platform's refusals into actionable <see cref="CliError"/>s.
    /// </summary>
    public static async Task<CliLoginResponse> ExchangeAsync(
        string apiUrl,
        string token,
        CancellationToken ct
    )
    {
        // Declared outside the try so that the null and empty-token check after the catch sees the
        // deserialized result.
        CliLoginResponse? session;
        try
        {
            // A new client per exchange, disposed when the try ends, so the bearer header set next
            // exists only on this client.
            using var http = CreateLoginHttp(apiUrl);
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                "Bearer",
                token
            );
            using var resp = await http.PostAsync("/api/v1/auth/cli", null, ct);
            if (!resp.IsSuccessStatusCode)
            {
                var err = await ApiError.FromResponseAsync(resp, ct, null, 2);
                // 401 and 403 get a message naming the URL, and a hint that a key works only on
                // its own platform, which replaces the server's hint. Other failure statuses keep
                // the hint parsed from the response.
                if (resp.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                {
                    throw new CliError(
                        "login failed: the platform at "
                            + apiUrl
                            + " refused the key: "
                            + err.Summary,
                        err.Detail,
                        "a key works only on the platform that issued it — a dedicated cluster is addressed with "
                            + PlatformHint
                            + ".",
                        err.Code,
                        2
                    );
                }
                throw new CliError(
                    "login failed: " + err.Summary,
                    err.Detail,
                    err.Hint,
                    err.Code,
                    2
                );
            }
            // Web defaults match property names case-insensitively, so a camelCase accessToken in
            // the body fills AccessToken. A literal null body leaves session null, which the check
            // below rejects.
            session = await resp.Content.ReadFromJsonAsync<CliLoginResponse>(
                new JsonSerializerOptions(JsonSerializerDefaults.Web),
                ct
            );
        }
        catch (HttpRequestException ex)
        {
            // Only transport failures land here. The CliErrors thrown above are not
            // HttpRequestExceptions, so they pass through unchanged.
            throw new CliError(
                "login failed: cannot reach the platform at " + apiUrl,
                ex.Message,
                "point the CLI at another platform with " + PlatformHint + ".",
                "platform_unreachable",
                2
            );
        }
        // A null body, or one without a usable access token, counts as failure, so every returned
        // session has a non-blank AccessToken.
        if (session is null || string.IsNullOrWhiteSpace(session.AccessToken))
        {
            throw new CliError(
                "login failed: the platform returned an empty session",
                null,
                "check that the key belongs to that platform, then try again.",
                "empty_session",
                2
            );
        }
        return session;
    }

    /// <summary>
    /// The session for a <c>VELBETEC_API_KEY</c> run: the key exchanged for a session.
    /// Never saved — the caller's saved login stays intact.
    /// </summary>
    public static async Task<CliConfig> FromEnvironmentKeyAsync(
        string key,
        CancellationToken ct
    )
    {
        // No session URL is passed, so this is VELBETEC_API_URL or the baked URL; this run never
        // reads the saved session.
        var apiUrl = CliConfig.ResolveApiUrl(null);
        CliLoginResponse session;
        try
        {
            session = await ExchangeAsync(apiUrl, key, ct);
        }
        catch (CliError err)
        {
            // Wraps any exchange failure so the message names the variable as the key's source.
            // The code and exit code are kept, and the hint points to checking or unsetting the
            // variable.
            throw new CliError(
                "the key in " + CliConfig.ApiKeyEnvVar + " was not accepted: " + err.Summary,
                err.Detail,
                "check the sk_ key in "
                    + CliConfig.ApiKeyEnvVar
                    + " and the platform it belongs to, or unset the variable to use the saved session.",
                err.Code,
                err.ExitCode
            );
        }
        // FromEnvironmentKey is init-only, so it has to be set at construction. With it true, Save
        // returns without writing anything.
        var cfg = new CliConfig { FromEnvironmentKey = true };
        Apply(cfg, session, apiUrl);
        return cfg;
    }

    /// <summary>Copy a session's identity + tokens into <paramref name="cfg"/>.</summary>
    public static void Apply(CliConfig cfg, CliLoginResponse session, string apiUrl)
    {
        // Every field is assigned, nulls included, so a field missing from the response ends up
        // null instead of keeping an earlier value.
        cfg.AccessToken = session.AccessToken;
        cfg.RefreshToken = session.RefreshToken;
        cfg.OrgId = session.OrgId;
        cfg.OrgSlug = session.OrgSlug;
        cfg.OrgName = session.OrgName;
        cfg.ProjectId = session.ProjectId;
        cfg.ProjectSlug = session.ProjectSlug;
        cfg.ProjectName = session.ProjectName;
        cfg.Env = session.Env;
        // Storing the resolved URL pins the session to it. Later commands fall back to it whenever
        // VELBETEC_API_URL is unset.
        cfg.ApiUrl = apiUrl;
    }

    /// <summary>
    /// A handler from PlatformCommandTestHooks, when one is set, replaces the default. Because
    /// disposeHandler is false, disposing the client leaves that handler usable for later
    /// exchanges.
    /// </summary>
    private static HttpClient CreateLoginHttp(string apiUrl)
    {
        var handler = PlatformCommandTestHooks.LoginHttpHandler;
        var http = handler is null ? new HttpClient() : new HttpClient(handler, false);
        http.BaseAddress = new Uri(apiUrl);
        return http;
    }
}

public sealed class LoginCommand : PlatformCommand<LoginCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "[token]")]
        [Description("Platform server API key (sk_*; client pk_* keys are refused). Omit for an interactive (hidden) prompt.")]
        public string? Token { get; init; }

        [CommandOption("--platform <url>")]
        [Description(
            "The platform to log in to, e.g. https://platform.<cluster>.velbetec.example/ for a dedicated cluster. "
                + "Wins over VELBETEC_API_URL; the session keeps it until the next login or logout."
        )]
        public string? Platform { get; init; }

        /// <summary>
        /// Only --platform is checked here, and leaving it out is valid. A blank token is handled
        /// in RunAsync, since the token can still come from the prompt.
        /// </summary>
        public override ValidationResult Validate()
        {
            return Platform is null || CliConfig.IsPlatformUrl(Platform)
                ? ValidationResult.Success()
                : ValidationResult.Error(
                    "--platform must be an absolute http(s) URL, e.g. https://platform.example.com/"
                );
        }
    }

    protected override bool RequiresLogin => false;

    /// <summary>Login is how the saved session is replaced — an env key changes nothing about it.</summary>
    protected override bool AcceptsEnvironmentKey => false;

    protected override async Task<int> RunAsync(
        CommandContext context,
        Settings s,
        CancellationToken ct
    )
    {
        var token = s.Token ?? string.Empty;
        if (string.IsNullOrWhiteSpace(token))
        {
            // Runs before the hidden prompt is shown, so a run that must not prompt gets the
            // message to pass the key as an argument.
            RequireNoPrompt(
                "the platform token",
                "pass the key as the argument: velbetec login <token>."
            );
            token = AnsiConsole.Prompt(
                new TextPrompt<string>("Platform token:").PromptStyle("yellow").Secret()
            );
        }
        // Trimming after the prompt covers both sources, so a pasted key with surrounding spaces
        // still works. An answer that is only whitespace gets its own empty_token error below.
        token = token.Trim();
        if (string.IsNullOrWhiteSpace(token))
        {
            throw new CliError("empty token", null, "pass an sk_* platform key.", "empty_token");
        }

        // Clear only resets fields in memory, including the old URL. The file on disk is untouched
        // until Save, so a failed exchange leaves the previous saved session as it was.
        var cfg = Config;
        cfg.Clear();

        // Session order: --platform, then VELBETEC_API_URL, then the baked default.
        var apiUrl = CliConfig.ResolveApiUrl(s.Platform, null, out var apiUrlSource);
        // The previous session's URL is not consulted. A URL taken from VELBETEC_API_URL is still
        // saved with the session, hence the warning below.
        var pinnedByEnvironment = apiUrlSource == ApiUrlSource.Environment;

        // Save follows a successful exchange and Apply. If ExchangeAsync throws, the command ends
        // before anything is written.
        var session = await CliSessionExchange.ExchangeAsync(apiUrl, token, ct);
        CliSessionExchange.Apply(cfg, session, apiUrl);
        cfg.Save();

        // api_url_source is the Label tag, so a URL taken from VELBETEC_API_URL is reported as
        // "env" and one from --platform as "argument".
        if (JsonMode)
        {
            CliOutput.WriteJson(
                new
                {
                    ok = true,
                    api_url = apiUrl,
                    api_url_source = CliConfig.Label(apiUrlSource),
                    org = session.OrgName,
                    project = session.ProjectName,
                    env = session.Env,
                }
            );
            return ExitCodes.Success;
        }

        CliOutput.MarkupLine(
            $"[green]✓[/] logged in to [bold]{Markup.Escape(session.ProjectName)}[/] "
                + $"[dim]({Markup.Escape(session.OrgName)})[/] [dim]env={Markup.Escape(session.Env)}[/] "
                + $"[dim]platform={Markup.Escape(apiUrl)}[/]"
        );
        // Apply saved the environment-derived URL into the session, so the warning explains that
        // it stays in effect after the variable is unset.
        if (pinnedByEnvironment)
        {
            CliOutput.MarkupLine(
                $"[yellow]![/] {CliConfig.ApiUrlEnvVar} is set: this session is pinned to {Markup.Escape(apiUrl)}. "
                    + "Every later command talks to it, with or without the variable, until the next login or logout."
            );
        }
        // EnvironmentApiKey is non-null only when the variable holds non-blank text. This login
        // still saved its session, but other commands will use the key instead.
        if (CliConfig.EnvironmentApiKey is not null)
        {
            CliOutput.MarkupLine(
                "[yellow]![/] "
                    + CliConfig.ApiKeyEnvVar
                    + " is set: every other command signs in with that key and ignores this session until it is unset."
            );
        }
        return ExitCodes.Success;
    }
}
