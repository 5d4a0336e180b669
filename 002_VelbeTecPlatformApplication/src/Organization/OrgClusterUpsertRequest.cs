namespace VelbeTec.Platform.Application.Organization;

/// <summary>Upsert of an infrastructure cluster row.</summary>
public sealed record OrgClusterUpsertRequest(
    string ClusterName,
    string DashboardUrl,
    string StatusUrl,
    string Region);
