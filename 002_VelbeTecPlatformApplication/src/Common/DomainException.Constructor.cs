namespace VelbeTec.Platform.Application.Common;

public sealed partial class DomainException
{
    /// <summary>
    /// The base message falls back to the title when no detail is given.
    /// </summary>
    public DomainException(int status, string code, string title, string? detail, IReadOnlyDictionary<string, string[]>? errors = null)
        : base(detail ?? title)
    {
        Status = status;
        Code = code;
        Title = title;
        Detail = detail;
        Errors = errors;
    }
}
