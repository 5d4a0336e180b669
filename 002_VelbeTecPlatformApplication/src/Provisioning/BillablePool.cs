namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// A machine pool that still holds or wants machines, and so still bills.
/// Destructive operations return it in their response, or name it in their
/// conflict when the operation cannot go ahead.
/// </summary>
public sealed record BillablePool(
    string PoolId,
    string Env,
    string ExecutorSlug,
    string Pop,
    int LiveMachines)
{
    public string Describe() =>
        $"machine pool '{ExecutorSlug}'@{Env}{(string.IsNullOrEmpty(Pop) ? string.Empty : "/" + Pop)} " +
        $"({PoolId}, {LiveMachines} live machine(s))";
}
