using System.Net.Http.Headers;
using VelbeTec.Platform.Cli.Configuration;
using VelbeTec.Platform.Cli.Output;

namespace VelbeTec.Platform.Cli.Client;

internal static class PlatformAuth
{
    /// <summary>
    /// Set Bearer from CliConfig and the X-Project-Slug/X-Env selection
    /// headers. When not logged in, only a warning is printed and no headers
    /// are attached.
    /// envOverride is the command's --env take: an explicit per-command
    /// value wins over the session env.
    /// </summary>
    public static void AttachIdentity(HttpClient http, CliConfig cfg, string? envOverride = null)
    {
        // With no token the client is left untouched, so requests go out anonymous instead of
        // failing here.
        if (string.IsNullOrWhiteSpace(cfg.AccessToken))
        {
            CliOutput.MarkupLine("[yellow]warn[/] not logged in. Run [bold]velbetec login[/] first.");
            return;
        }

        // Trim drops stray whitespace around a stored token so the Bearer value stays a single
        // clean parameter.
        http.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", cfg.AccessToken.Trim());

        // Add appends rather than replaces, so calling this twice on one HttpClient sends
        // duplicate selection headers.
        if (!string.IsNullOrWhiteSpace(cfg.ProjectSlug))
            http.DefaultRequestHeaders.Add("X-Project-Slug", cfg.ProjectSlug);
        // A blank override counts as absent and falls back to the session env.
        var env = string.IsNullOrWhiteSpace(envOverride) ? cfg.Env : envOverride;
        if (!string.IsNullOrWhiteSpace(env))
            http.DefaultRequestHeaders.Add("X-Env", env);
    }
}
