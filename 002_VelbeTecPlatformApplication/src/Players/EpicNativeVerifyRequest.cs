namespace VelbeTec.Platform.Application.Players;

/// <summary>Native Epic Online Services exchange payload: <c>ExternalAuthToken</c> = <c>ExchangeCode</c> from the Epic C++ SDK.</summary>
public sealed record EpicNativeVerifyRequest(string ExternalAuthToken);
