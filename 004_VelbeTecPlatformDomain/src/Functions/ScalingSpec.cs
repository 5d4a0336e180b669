/*
 * Replica scaling settings: a policy (default "auto"), desired count and optional bounds.
 */
namespace VelbeTec.Platform.Domain.Functions;

public class ScalingSpec
{
    public string Policy { get; set; } = "auto";
    public int DesiredReplicas { get; set; }
    public int? MinReplicas { get; set; }
    public int? MaxReplicas { get; set; }
}
