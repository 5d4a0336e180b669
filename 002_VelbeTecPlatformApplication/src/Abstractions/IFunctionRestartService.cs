/*
 * Declares restarts in a project environment, either for one function by id or for functions
 * selected by a secret name.
 */
namespace VelbeTec.Platform.Application.Abstractions;

public interface IFunctionRestartService
{
    Task<int> RestartFunctionAsync(string projectId, string env, string functionId, CancellationToken ct);
    /// <summary>
    /// The secret-based restart returns a list of strings, while the single restart returns an int.
    /// </summary>
    Task<IReadOnlyList<string>> RestartFunctionsForSecretAsync(string projectId, string env, string secretName, CancellationToken ct);
}
