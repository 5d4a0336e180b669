namespace VelbeTec.Platform.Cli.Deploy;

/// <summary>Terminal state of the poll loop.</summary>
public enum DeployPollStatus
{
    Deployed,
    Failed,
    Timeout,
    /// <summary>
    /// SessionExpired ends polling as its own outcome, apart from Failed.
    /// </summary>
    SessionExpired,
}
