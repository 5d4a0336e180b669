using VelbeTec.Platform.Cli.Client;

namespace VelbeTec.Platform.Cli.Deploy;

/// <summary>Progress sink for the deploy flow: bundling steps, acceptance and pipeline phases.</summary>
public interface IDeployProgress
{
    /// <summary>
    /// Wraps one labelled unit of work and returns whatever that work produces.
    /// </summary>
    Task<T> StepAsync<T>(string label, Func<Task<T>> work);

    void Bundled(long bytes, int files, int vendored, string language);

    void Accepted(DeploymentInfo info);

    /// <summary>
    /// elapsed is the time reported alongside this phase message.
    /// </summary>
    void Phase(string phase, string message, TimeSpan elapsed);
}
