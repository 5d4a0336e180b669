/*
 * Joins a project id and environment into one slash-separated scope key.
 */
namespace VelbeTec.Platform.Application.StateAuthority;

public static class StateAuthorityScopeKey
{
    public static string Of(string projectId, string env)
    {
        // Example: "p1" and "prod" give "p1/prod"; a null part becomes empty.
        return projectId + "/" + env;
    }
}
