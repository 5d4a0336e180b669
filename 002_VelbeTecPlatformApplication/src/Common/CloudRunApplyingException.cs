namespace VelbeTec.Platform.Application.Common;

/// <summary>A Cloud Run service redeploy was accepted but the canonical serving revision has not yet caught up. This
/// is a bounded latency condition, not a failed redeploy: it carries the <see cref="FunctionId"/> and the target's
/// <see cref="DeployId"/> so the artifact commit step can wait for the roll-out itself instead of reporting a gateway
/// error. It is raised only while the canonical name is kept: a service that was replaced (old one deleted) has
/// nothing left to be "still applying", and reporting it that way would hide the real outcome.</summary>
public sealed class CloudRunApplyingException : Exception
{
    public CloudRunApplyingException(string functionId, string deployId)
        : base("Cloud Run rollout still applying")
    {
        FunctionId = functionId;
        DeployId = deployId;
    }

    /// <summary>
    /// Both ids are stored exactly as given, with no null or empty check. The message is fixed, so
    /// callers must branch on this type and these two properties, not on the text.
    /// </summary>
    public string FunctionId { get; }
    public string DeployId { get; }
}
