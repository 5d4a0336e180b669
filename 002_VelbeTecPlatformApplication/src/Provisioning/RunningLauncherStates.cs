/*
 * String constants for the states a running launcher reports, each spelled in lower case.
 */
namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>States reported for a running launcher.</summary>
public static class RunningLauncherStates
{
    public const string Current = "current";
    public const string Pulling = "pulling";
    public const string Replacing = "replacing";
    public const string Failed = "failed";
    public const string Unmanaged = "unmanaged";
}
