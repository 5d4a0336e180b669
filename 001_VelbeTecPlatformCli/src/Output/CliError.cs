namespace VelbeTec.Platform.Cli.Output;

/// <summary>
/// A user-facing failure the CLI printed a story for: one plain line saying what happened, one saying why where it
/// knows it, and — for the failures that have one obvious next step — one line suggesting it.
/// Carrying the story here instead of as bare exit codes lets every failure read alike.
/// </summary>
public sealed class CliError : Exception
{
    /// <summary>The exit code of an ordinary failure.</summary>
    public const int DefaultExitCode = 1;

    public CliError(string summary, string? detail = null, string? hint = null, string? code = null,
        int exitCode = DefaultExitCode, IReadOnlyDictionary<string, string>? data = null)
        : base(summary)
    {
        // Summary is never null or blank, so the printing code can always show a headline.
        Summary = string.IsNullOrWhiteSpace(summary) ? "unknown error" : summary.Trim();
        // Blank optional fields are stored as null rather than empty, so "absent" has a single
        // form.
        Detail = Blank(detail) ? null : detail!.Trim();
        Hint = Blank(hint) ? null : hint!.Trim();
        Code = Blank(code) ? null : code!.Trim();
        ExitCode = exitCode;
        // An empty dictionary is stored as null, matching the "null when there are none" rule.
        MachineData = data is { Count: > 0 } ? data : null;
    }

    /// <summary>One plain sentence, no trailing period - the human face takes the punctuation.</summary>
    public string Summary { get; }

    /// <summary>Why, where the failure says why; null when the summary already says it all.</summary>
    public string? Detail { get; }

    /// <summary>The suggested next step; null when there is no honest one to make.</summary>
    public string? Hint { get; }

    /// <summary>
    /// A stable lowercase snake_case machine id (e.g. <c>manifest_invalid</c>, <c>not_found</c>) a script can branch
    /// on without parsing English. Null when the caller gave none.
    /// </summary>
    public string? Code { get; }

    /// <summary>The process exit code: 1 for ordinary failures.</summary>
    public int ExitCode { get; }

    /// <summary>
    /// Extra fields the caller knows that the summary, detail and hint omit; null when there are none.
    /// </summary>
    public IReadOnlyDictionary<string, string>? MachineData { get; }

    /// <summary>
    /// Treats whitespace-only as blank, just as the summary check does.
    /// </summary>
    private static bool Blank(string? value) => string.IsNullOrWhiteSpace(value);
}
