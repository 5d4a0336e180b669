/*
 * Immutable records that carry filter and paging values for listing functions, invocations, log
 * lines and deploys, plus one record grouping trigger, alert, environment variable and secret
 * binding collections.
 */
using VelbeTec.Platform.Domain.Functions;

namespace VelbeTec.Platform.Application.Functions;

/// <summary>
/// Status, Q, Offset and Take must be passed positionally, while Env and Kind default to null and
/// may be omitted.
/// </summary>
public sealed record FunctionsListQuery(
	string Status,
	bool? Deprecated,
	string Q,
	int Offset,
	int Take,
	string? Env = null,
	string? Kind = null);

/// <summary>
/// Every collection is nullable and init-only, so a caller sets any subset through an object
/// initializer.
/// </summary>
public sealed record FunctionChildRemovals
{
	public IReadOnlyCollection<FunctionTrigger>? Triggers { get; init; }
	public IReadOnlyCollection<AlertRule>? Alerts { get; init; }
	public IReadOnlyCollection<EnvVar>? EnvVars { get; init; }
	public IReadOnlyCollection<SecretBinding>? SecretBindings { get; init; }
}

public sealed record InvocationQuery(
	string? FunctionId = null,
	string? ReplicaId = null,
	string? Region = null,
	string? Status = null,
	string? TriggerType = null,
	DateTime? From = null,
	DateTime? To = null,
	int Take = 51);

public sealed record LogLineQuery(
	string? Level = null,
	DateTime? From = null,
	DateTime? To = null,
	string? Q = null,
	string? TraceId = null,
	int Take = 100);

public sealed record DeployQuery(
	string? Status = null,
	string? BuildStatus = null,
	string? Branch = null,
	string? Env = null,
	int Take = 51);
