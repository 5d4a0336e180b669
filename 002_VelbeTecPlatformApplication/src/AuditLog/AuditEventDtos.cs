namespace VelbeTec.Platform.Application.AuditLog;

/// <summary>One audit row, in the dashboard/contextOS vocabulary.</summary>
public sealed record AuditEventDto(
    string Id,
    DateTime At,
    AuditUserDto User,
    string Action,
    string Target,
    string Detail,
    string Ip,
    AuditContextDto Context);

/// <summary>The actor; Name is resolved from identity (no raw IdP API — spec §5 #29).</summary>
public sealed record AuditUserDto(string Id, string Name);
