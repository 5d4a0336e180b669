namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// How a function's game servers are hosted — which fleet-hosting mode each of its capacity
/// groups gets when the function graduates to a real fleet. Recorded explicitly because the
/// create body can only carry the function's own id, never a group's.
/// </summary>
public sealed record GameServerHosting(string FunctionId, string HostingMode);
