namespace VelbeTec.Platform.Application.FunctionBuild;

/// <summary>
/// Raised when a deploy unit's <c>platform.json</c> (spec §5.5.1) is invalid.
/// </summary>
public sealed class ManifestValidationException : Exception
{
    /// <summary>
    /// Empty for parse failures rather than null, so callers can always enumerate it.
    /// </summary>
    public IReadOnlyList<string> Errors { get; } = [];

    public ManifestValidationException(string message) : base(message) { }
    public ManifestValidationException(string message, Exception inner) : base(message, inner) { }

    /// <summary>
    /// Holds one entry per failed rule.
    /// </summary>
    public ManifestValidationException(string message, IReadOnlyList<string> errors) : base(message)
        => Errors = errors;
}
