namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// The fixed, system-wide environment set: <c>prod</c> and <c>dev</c>.
/// </summary>
public static class ProvisionedEnvironments
{
    /// <summary>All environments provisioned per project, in
    /// (production, dev) order.</summary>
    public static readonly string[] All = new[] { "prod", "dev" };
}
