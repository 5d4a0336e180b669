namespace VelbeTec.Platform.Application.Players;

/// <summary>Response from provider sign-in: the player identifier and whether they are new.</summary>
public sealed record PlayerSignInResponse(string PlayerId, bool IsNew);
