namespace VelbeTec.Platform.Application.Account;

/// <summary>Envelope for the session list — matches the console <c>{ data: [...] }</c> shape.</summary>
public sealed record OperatorSessionListDto(IReadOnlyList<OperatorSessionDto> Data);
