namespace VelbeTec.Platform.Cli.Output;

using System.Text.Json;
using VelbeTec.Platform.Application.FunctionBuild;
using VelbeTec.Platform.Cli.Deploy;

/// <summary>
/// Maps what a command catches into the <see cref="CliError"/> its caller prints: network, timeout, manifest,
/// staging and local file failures each get their own story; whatever matches none of these is reported as exactly
/// what it is.
/// </summary>
public static class CliErrors
{
    /// <summary>
    /// Carries no detail, since the summary already says everything.
    /// </summary>
    public static CliError NotLoggedIn() =>
        new(
            "not logged in",
            hint: "run `velbetec login` first.",
            code: "not_logged_in");

    /// <summary>The env for the command could not be resolved; <paramref name="reason"/> says why.</summary>
    public static CliError NoEnv(string reason) =>
        new(
            "env could not be resolved",
            detail: reason,
            hint: "pass --env <env-name>, or run `velbetec login` again with a key for that env.",
            code: "env_not_resolved");

    /// <summary>
    /// A missing argument or confirmation in <c>--json</c> mode: a human can be asked, a machine can't, so the
    /// command fails and names what to pass instead of hanging on a prompt nothing can answer.
    /// </summary>
    public static CliError PromptUnavailable(string what, string instead) =>
        new($"{what} cannot be prompted for in --json mode", null, instead, "prompt_unavailable");

    /// <summary>
    /// The path prefix, when given, shows the user which manifest file the message refers to.
    /// </summary>
    public static CliError InvalidManifest(ManifestValidationException manifest, string? manifestPath = null) =>
        new("platform.json is invalid", manifestPath is null ? manifest.Message : $"{manifestPath}: {manifest.Message}",
            "fix the manifest fields the message names; --dry-run re-checks them without deploying.",
            "invalid_manifest");

    /// <summary>
    /// Maps one exception to its human face. <paramref name="apiUrl"/> lands in the unreachable headline when known.
    /// </summary>
    public static CliError FromException(Exception ex, string? apiUrl = null) => ex switch
    {
        CliError typed => typed,
        DeployStagingException staging => new CliError("deploy bundle could not be staged", staging.Message,
            code: "invalid_bundle"),
        ManifestValidationException manifest => InvalidManifest(manifest),
        HttpRequestException httpEx => new CliError(
            apiUrl is null ? "cannot reach the platform" : $"cannot reach the platform at {apiUrl}",
            detail: httpEx.Message,
            hint: "check the network and VELBETEC_API_URL, then retry.",
            code: "platform_unreachable"),
        // A cancelled call escaping to here is treated as the platform not answering in time.
        TaskCanceledException or OperationCanceledException => new CliError(
            "the platform did not answer in time",
            detail: ex.Message,
            hint: "retry; if it keeps timing out the platform stand is likely down.",
            code: "platform_timeout"),
        JsonException jsonEx => new CliError(
            "the platform returned a response this CLI could not read",
            detail: jsonEx.Message,
            hint: "this usually means the CLI and the platform are on different contract versions — update the CLI.",
            code: "unreadable_response"),
        IOException or UnauthorizedAccessException => new CliError(
            "local file access failed",
            detail: ex.Message,
            code: "local_io_failed"),
        _ => new CliError(
            "unexpected failure",
            detail: ex.GetType().Name + ": " + ex.Message,
            code: "unexpected"),
    };
}
