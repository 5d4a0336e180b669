namespace VelbeTec.Platform.Cli.Output;

using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Builds a <see cref="CliError"/> out of what a failed platform call leaves behind: the body is read as an
/// RFC 7807 problem document — <c>title</c> carries the service's text or its snake-case code; <c>detail</c> is the
/// human tail; an optional <c>code</c> takes the title's place as the machine code when present. The mapping from
/// machine codes the CLI knows to what to do is kept here too, so the JSON error surface and the human rendering
/// agree word for word.
/// </summary>
public static class ApiError
{
    /// <summary>
    /// Only a body that is not a problem document is cut to this length; an ellipsis marks the cut.
    /// </summary>
    public const int MaxRawBodyLength = 400;
    /// <summary>
    /// The machine codes the CLI knows, paired with the sentence that names the fix.
    /// </summary>
    public static IReadOnlyDictionary<string, string> KnownCodeHints => CodeHints;

    /// <summary>
    /// Case-insensitive, so a code like "ENV_NOT_LINKED" gets the same hint.
    /// </summary>
    private static readonly Dictionary<string, string> CodeHints =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["env_not_linked"] = "that env is not linked to this session — run `velbetec login` with a key for it, or pass --env <env-name>.",
            ["invalid_manifest"] = "check platform.json (env / secrets / scaling / triggers) and the csproj dependencies the bundle has to carry.",
            ["token_slug_stale"] = "your session is out of date and could not be refreshed — run `velbetec login` again.",
            ["secret_in_use"] = "a deployed function still declares this secret — drop the manifest reference, redeploy, then delete it.",
        };


    /// <summary>
    /// Reads the failed response into an error ready to throw. <paramref name="action"/> becomes the
    /// summary prefix (the verb the caller was trying, e.g. <c>secrets set</c>); the body — <c>title</c>,
    /// <c>detail</c>, optional <c>code</c> — is the contract's problem document.
    /// A body that carries none of these still falls back to the raw, truncated text.
    /// </summary>
    public static async Task<CliError> FromResponseAsync(
        HttpResponseMessage response,
        CancellationToken ct,
        string? action = null,
        int exitCode = CliError.DefaultExitCode)
    {
        string raw;
        try
        {
            // A body that cannot be read is treated like an empty one, and the status line then
            // becomes the message.
            raw = await response.Content.ReadAsStringAsync(ct);
        }
        catch (Exception)
        {
            raw = string.Empty;
        }
        return Translate((int)response.StatusCode, response.ReasonPhrase, raw, action, exitCode);
    }

    /// <summary>The body → error mapping <see cref="FromResponseAsync"/> applies after reading the body.</summary>
    public static CliError Translate(int status, string? reasonPhrase, string? body, string? action = null,
        int exitCode = CliError.DefaultExitCode)
    {
        var (title, problemDetail, code) = ParseProblem(body);
        // An explicit code wins; otherwise a title only counts as the code when it looks
        // machine-readable.
        var machineCode = code ?? (LooksMachineReadable(title) ? title : null);
        var statusLine = string.IsNullOrWhiteSpace(reasonPhrase)
            ? $"platform returned HTTP {status}"
            : $"platform returned {status} {reasonPhrase!.Trim()}";
        var hasProblem = title is not null || problemDetail is not null || code is not null;
        var humanTitle = HumanTitle(title, machineCode);
        // Detail comes before title, and the status line is used only when the body gave neither.
        var headline = FirstNonBlank(problemDetail, humanTitle) ?? statusLine;
        var summary = string.IsNullOrWhiteSpace(action) ? headline : $"{action} failed: {headline}";
        // With a problem document the status line serves as the detail; otherwise the trimmed raw
        // body does, or nothing when it is blank.
        var errorDetail = hasProblem ? statusLine : string.IsNullOrWhiteSpace(body) ? null : Truncate(body.Trim());

        return new CliError(summary, errorDetail, HintFor(machineCode, status), machineCode, exitCode);
    }

    /// <summary>
    /// The single hint line for a machine code, falling back to the status class when the code is not one the
    /// CLI knows.
    /// </summary>
    public static string? HintFor(string? code, int status)
    {
        // A known code beats the status class: a 404 carrying "secret_in_use" gets the secret
        // hint.
        if (!string.IsNullOrWhiteSpace(code) && CodeHints.TryGetValue(code, out var hint))
        {
            return hint;
        }

        // 402 and any status not listed here get no hint at all.
        return status switch
        {
            401 or 403 => "session expired or key lacks access — run `velbetec login`",
            402 => null,
            404 => "not found on this platform / project — check the name with `velbetec functions list`, or that the session points at the right project.",
            409 => "conflict — something else changed or still depends on this resource; re-read its current state before retrying.",
            422 => "the platform rejected the request body — fix the reported field and retry.",
            >= 500 => "the platform is unhealthy — retry in a moment; if it keeps failing, the platform stand is down.",
            _ => null,
        };
    }

    /// <summary>The RFC 7807 fields <see cref="Translate"/> reads; every field is its own nullable.</summary>
    public static (string? Title, string? Detail, string? Code) ParseProblem(string? body)
    {
        if (string.IsNullOrWhiteSpace(body))
        {
            return (null, null, null);
        }
        try
        {
            using var document = JsonDocument.Parse(body);
            // Valid JSON that is not an object, such as an array or a bare string, counts as no
            // problem document.
            return document.RootElement.ValueKind != JsonValueKind.Object
                ? (null, null, null)
                : (ReadString(document.RootElement, "title"), ReadString(document.RootElement, "detail"),
                    ReadString(document.RootElement, "code"));
        }
        catch (JsonException)
        {
            return (null, null, null);
        }
    }

    private static string? ReadString(JsonElement root, string name)
    {
        // Fields that are missing, not strings or blank all become null, so callers need only
        // check for null.
        if (!root.TryGetProperty(name, out var value) || value.ValueKind != JsonValueKind.String ||
            string.IsNullOrWhiteSpace(value.GetString()))
        {
            return null;
        }
        return value.GetString()!.Trim();
    }

    /// <summary>
    /// A machine-readable title reads better with its underscores rendered as spaces as the human heading, while the
    /// machine code stays intact for <see cref="HintFor"/>.
    /// </summary>
    private static string? HumanTitle(string? title, string? machineCode)
    {
        if (string.IsNullOrWhiteSpace(title))
        {
            return null;
        }
        // Only the exact code is softened: "env_not_linked" turns into "env not linked", while
        // free text keeps its underscores.
        return machineCode is not null && string.Equals(title, machineCode, StringComparison.Ordinal)
            ? title.Replace('_', ' ')
            : title;
    }

    /// <summary>
    /// A title made only of lowercase letters, digits and underscores reads as a machine code when it holds an
    /// underscore or is at most 24 characters long.
    /// </summary>
    internal static bool LooksMachineReadable(string? title)
    {
        if (string.IsNullOrWhiteSpace(title))
        {
            return false;
        }

        foreach (var ch in title)
        {
            var lower = ch is >= 'a' and <= 'z';
            var digit = ch is >= '0' and <= '9';
            if (!lower && !digit && ch != '_')
            {
                return false;
            }
        }

        // "timeout" (7 characters) is a code, while a 30-character run of lowercase letters with
        // no underscore is not.
        return title.Contains('_') || title.Length <= 24;
    }

    private static string? FirstNonBlank(string? a, string? b) =>
        string.IsNullOrWhiteSpace(a) ? string.IsNullOrWhiteSpace(b) ? null : b : a;

    private static string Truncate(string value) =>
        value.Length <= MaxRawBodyLength ? value : value[..MaxRawBodyLength] + "…";
}
