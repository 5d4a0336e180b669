using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Configuration;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

/// <summary>
/// Test seam: when set, <see cref="PlatformCommand{TSettings}.CreateClient"/> uses this factory instead
/// of real HTTP. Lets command tests drive a `FakeHandler`-backed <see cref="PlatformApiClient"/>.
/// </summary>
internal static class PlatformCommandTestHooks
{
    public static Func<CliConfig, string?, PlatformApiClient>? ClientFactory { get; set; }

    /// <summary>Replaces the configuration that platform commands load — so tests can inject a
    /// config with an api key / environment and never touch the real user config file.</summary>
    public static Func<CliConfig>? ConfigFactory { get; set; }

    /// <summary>Injects the HTTP handler <c>velbetec login</c> uses for its session exchange.</summary>
    public static HttpMessageHandler? LoginHttpHandler { get; set; }
}

/// <summary>
/// Base for every platform-control-plane command: loads <see cref="CliConfig"/>, enforces login
/// (env-key or session per command), writes the global error shape on <see cref="CliError"/>
/// and other failures, and gives subcommands a <see cref="CreateClient"/> factory.
/// </summary>
public abstract class PlatformCommand<TSettings> : AsyncCommand<TSettings>
    where TSettings : GlobalSettings
{
    // Lazy: the CLI's type scan constructs every command, including game-server commands
    // that must not touch the filesystem at construction time.
    private CliConfig? _config;
    /// <summary>
    /// Config is loaded on first use and cached; the test factory, when set, replaces the user
    /// config file entirely.
    /// </summary>
    protected CliConfig Config => _config ??= PlatformCommandTestHooks.ConfigFactory?.Invoke() ?? CliConfig.Load();

    /// <summary>True when the user asked for raw JSON on this invocation.</summary>
    protected bool JsonMode { get; private set; }

    /// <summary>
    /// Whether this command needs a logged-in session. Default true; read-only / bootstrap commands
    /// (<c>env list</c>, <c>whoami</c>) may override to allow host-side use.
    /// </summary>
    protected virtual bool RequiresLogin => true;

    /// <summary>
    /// Whether this command accepts <c>VELBETEC_API_KEY</c> in place of a login. Default true:
    /// when the key is set, <see cref="ExecuteAsync"/> exchanges it for a session before invoking
    /// <see cref="RunAsync"/>.
    /// </summary>
    protected virtual bool AcceptsEnvironmentKey => true;

    protected sealed override async Task<int> ExecuteAsync(
        CommandContext context, TSettings settings, CancellationToken ct)
    {
        // Set before the try so errors raised anywhere below are written in the chosen output
        // format.
        JsonMode = settings.Json;
        CliOutput.UseJson(settings.Json);
        try
        {
            // VELBETEC_API_KEY takes precedence over a login token — the env key is a deployment
            // credential, the token may be a stale account leftover.
            if (AcceptsEnvironmentKey && PlatformCommandTestHooks.ConfigFactory is null
                                      && CliConfig.EnvironmentApiKey is { } apiKey)
            {
                // Assigning _config directly replaces any loaded file config for the rest of this
                // invocation, including the login check just below.
                _config = await CliSessionExchange.FromEnvironmentKeyAsync(apiKey, ct);
            }
            // Reads Config, not _config, so the file config is loaded here when no environment key
            // was exchanged.
            if (RequiresLogin && string.IsNullOrWhiteSpace(Config.AccessToken))
                throw CliErrors.NotLoggedIn();
            return await RunAsync(context, settings, ct);
        }
        catch (Exception ex)
        {
            // _config may still be null if the failure came before any config load; the error is
            // then built without an API URL.
            var error = CliErrors.FromException(ex, _config?.ResolvedApiUrl);
            CliOutput.WriteError(error);
            return error.ExitCode;
        }
    }

    /// <summary>Test seam: runs the command the same way Spectre's parser would.</summary>
    internal Task<int> InvokeForTests(CommandContext context, TSettings settings, CancellationToken ct)
        => ExecuteAsync(context, settings, ct);

    protected abstract Task<int> RunAsync(CommandContext context, TSettings settings, CancellationToken ct);

    // -- shared helpers ------------------------------------------------------

    /// <summary>
    /// Resolved target environment: explicit flag wins, then the logged-in session's env — which,
    /// via VELBETEC_API_KEY, is implied by the API key. A resolved value unknown to this CLI is an
    /// error, not a silent pass-through.
    /// </summary>
    protected string ResolveEnv(string? flag)
    {
        var (env, invalid) = CliEnv.Resolve(Config, flag);
        // An unknown environment throws rather than falling back, so a typo never targets a
        // different environment.
        return invalid is not null ? throw CliErrors.NoEnv(invalid) : env;
    }

    protected PlatformApiClient CreateClient(string? env = null) =>
        PlatformCommandTestHooks.ClientFactory?.Invoke(Config, env) ?? new PlatformApiClient(Config, env);

    /// <summary>
    /// Scripts (<c>--json</c>) cannot be prompted: fail loudly so automation never hangs and never
    /// silently proceeds.
    /// </summary>
    protected void RequireNoPrompt(string what, string instead)
    {
        if (JsonMode) throw CliErrors.PromptUnavailable(what, instead);
    }

    /// <summary>
    /// Destructive confirmation gate. <paramref name="yes"/> (the command's <c>--yes</c>) short-circuits
    /// the prompt; otherwise the prompt is rendered — but when stdin is redirected it cannot be
    /// render at all, so the command fails instead of hanging on a question nobody sees.
    /// </summary>
    protected bool ConfirmOrAbort(string question, string what, string instead, bool yes)
    {
        if (yes) return true;
        // In JSON mode this throws before the terminal check, so scripts get the
        // prompt_unavailable error even with a real terminal.
        RequireNoPrompt(what, instead);
        if (Console.IsInputRedirected)
            throw new CliError(
                $"refusing to continue without --yes: {what} cannot be shown when stdin is not a terminal",
                "the prompt would reach nobody, so consent has to be explicit.", instead, "prompt_unavailable", 1);
        // Defaults to false so pressing Enter without an answer does not confirm a destructive
        // action.
        var ok = Spectre.Console.AnsiConsole.Confirm(question, false);
        if (!ok) CliOutput.MarkupLine("[dim]aborted.[/]");
        return ok;
    }
}
