namespace VelbeTec.Platform.Application.Players;

/// <summary>Hex session ticket from the Steamworks Unity / C++ SDK (<c>GetAuthSessionTicket</c>).</summary>
public sealed record SteamNativeVerifyRequest(string Ticket);
