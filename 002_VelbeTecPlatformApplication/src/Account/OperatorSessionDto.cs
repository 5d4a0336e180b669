namespace VelbeTec.Platform.Application.Account;

/// <summary>Per-operator Auth session projection shown on Profile Settings.</summary>
public sealed record OperatorSessionDto(string Id, string Device, string Location, string Ip,
    string Provider, DateTime LastActiveAt, DateTime ExpiresAt, bool Current);
