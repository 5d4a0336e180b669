namespace VelbeTec.Platform.Application.Projects;

// the purge instant for a project deactivated at a given time
public interface IProjectRetentionPolicy
{
    /// <summary>
    /// The nullable result matches the nullable purgeAt taken by the deactivate calls.
    /// </summary>
    DateTime? PurgeAtFor(DateTime deactivatedAtUtc);
}
