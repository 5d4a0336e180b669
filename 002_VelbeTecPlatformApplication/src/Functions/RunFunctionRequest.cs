using System.Collections.Generic;

namespace VelbeTec.Platform.Application.Functions;

/// <summary>
/// A request to run a function: the function's id and the invocation
/// input as a JSON object.
/// </summary>
public sealed record RunFunctionRequest(
    string FunctionId,
    Dictionary<string, object?> Payload);

/// <summary>
/// The synchronous acknowledgment for an accepted run, carrying the id
/// of the run.
/// </summary>
public sealed record RunFunctionResultDto(string RunId);
