using VelbeTec.Platform.Domain.Functions;

namespace VelbeTec.Platform.Application.Functions;

/// <summary>Port over Mongo <c>functions</c>. All mutators bump revision + write history atomically.</summary>
public interface ICloudFunctionStore
{
    /// <summary>
    /// Takes the project id alongside the function id, unlike FindByIdAsync, so use this form when
    /// the caller's project must constrain the lookup. The result is nullable and a miss must be
    /// handled.
    /// </summary>
    Task<CloudFunction?> FindAsync(string projectId, string functionId, CancellationToken ct);
    Task<IReadOnlyList<CloudFunction>> ListAsync(string projectId, FunctionsListQuery query, CancellationToken ct);
    Task<int> CountLiveAsync(string projectId, CancellationToken ct);
    /// <summary>
    /// A yes/no check only. Pairing it with a later AddAsync is two separate calls, so on its own
    /// it cannot stop a concurrent insert of the same slug.
    /// </summary>
    Task<bool> SlugExistsAsync(string projectId, string slug, CancellationToken ct);
    /// <summary>
    /// Takes no env, yet FindBySlugEnvAsync states slugs are unique per env, not per project.
    /// Prefer the env form whenever the caller knows the env.
    /// </summary>
    Task<CloudFunction?> FindBySlugAsync(string projectId, string slug, CancellationToken ct);
    /// <summary>Per-env lookup used by the ingress hot path. Slugs are unique per env, not per
    /// project, so the same slug can resolve to a different function in production vs. a PR pool.</summary>
    Task<CloudFunction?> FindBySlugEnvAsync(string projectId, string env, string slug, CancellationToken ct);
    /// <summary>
    /// No project parameter, so the due list spans every project. The cutoff comes from the caller
    /// so one tick judges every trigger against the same instant. A row here is only a candidate:
    /// the fire belongs to whichever pod wins IScheduledTriggerStore.TryAdvanceAsync.
    /// </summary>
    Task<IReadOnlyList<CloudFunction>> ListWithDueScheduledTriggersAsync(DateTime nowUtc, CancellationToken ct);
    /// <summary>
    /// Bare id lookup with no project scoping. A caller acting for one project should check the
    /// returned row's project itself.
    /// </summary>
    Task<CloudFunction?> FindByIdAsync(string functionId, CancellationToken ct);
    /// <summary>
    /// No project or env filter. Per FindDeployedBySlugAsync, this is the lookup that may surface
    /// drafts, so system callers resolving a live function should not use it.
    /// </summary>
    Task<CloudFunction?> FindBySlugGlobalAsync(string slug, CancellationToken ct);
    /// <summary>
    /// Resolve the deployed function for <paramref name="kind"/> (+= <paramref name="slug"/>, <paramref name="env"/>) on a project/env.
    /// System callers (CF server binding, function-to-function callers) must NOT see uncommitted drafts — that would let a
    /// half-edited function answer real requests. Only the REST/operator surface may opt back into drafts via the
    /// <see cref="FindBySlugGlobalAsync"/> lookup.
    /// </summary>
    Task<CloudFunction?> FindDeployedBySlugAsync(string projectId, string slug, string kind, string env, CancellationToken ct);
    /// <summary>
    /// Caller/matchmaking path: drafts are acceptable for authoring/admin, but they must not steal a phrase that is already
    /// owned by another function in the same env. We return the earliest decision-eligible row with this slug.
    /// </summary>
    Task<CloudFunction?> FindDecisionEligibleBySlugAsync(string projectId, string env, string slug, CancellationToken ct);
    /// <summary>
    /// Spans every env of the project. Use ListByProjectEnvAsync when only one env matters.
    /// </summary>
    Task<IReadOnlyList<CloudFunction>> ListByProjectAsync(string projectId, CancellationToken ct);
    /// <summary>Functions in one project+env. Used by the runtime-config publisher to compile a
    /// per-env config document (the Mongo compound index covers this query — see
    /// <see cref="MongoFunctionStore"/>).</summary>
    Task<IReadOnlyList<CloudFunction>> ListByProjectEnvAsync(string projectId, string env, CancellationToken ct);
    /// <summary>Load all project functions across envs for one mutation that must validate/rewrite the whole project.</summary>
    Task<IReadOnlyList<CloudFunction>> ListByProjectForMutationAsync(string projectId, CancellationToken ct);
    /// <summary>Search/paging path: return one or more rows per function id, with the decision-eligible/runnable,
    /// non-draft version first. Historical drafts remain observable and navigable.</summary>
    Task<IReadOnlyList<CloudFunction>> ListByIdsAsync(IReadOnlyCollection<string> functionIds, CancellationToken ct);
    /// <summary>Distinct project ids that currently have at least one non-draft <c>kind=script</c>,
    /// <c>active=true</c>, non-draining function deployment. Used by the startup bootstrap to pre-spawn
    /// shards so a taken-down prod isn't left waiting up to <c>SupervisorTickInterval</c> for the first
    /// per-env poll to fire.</summary>
    Task<IReadOnlyList<string>> ListProjectIdsWithLiveFunctionsAsync(CancellationToken ct);
    /// <summary>
    /// Secret bindings across all listed functions, flattened to (function, name) pairs. Missing-secret
    /// validation compares these against the project's existing secret catalog rows for the function's env.
    /// </summary>
    Task<IReadOnlyList<SecretBinding>> ListSecretBindingsAsync(IReadOnlyCollection<string> functionIds, IReadOnlyCollection<string> names, CancellationToken ct);
    /// <summary>
    /// Insert a new function row. Used by setup-project (the five reserved entrypoints) and by
    /// <c>POST /functions</c>. Does not touch the ingress gateway — the caller wires that up via
    /// <see cref="IIngressRouteMirror"/> after this returns.
    /// </summary>
    Task AddAsync(CloudFunction fn, CancellationToken ct);
    /// <summary>
    /// Takes the whole row rather than an id, so the caller must have loaded it first.
    /// </summary>
    Task DeleteAsync(CloudFunction fn, CancellationToken ct);
    /// <summary>
    /// The optional removals come after the token with a null default. Callers that only change
    /// fields on the row can leave them out.
    /// </summary>
    Task UpdateAsync(CloudFunction fn, CancellationToken ct, FunctionChildRemovals? removals = null);
}

/// <summary>
/// Every call is keyed by project and env. A secret name present in one env says nothing about the
/// same name in another env.
/// </summary>
public interface ISecretStore
{
    Task<IReadOnlyList<Secret>> ListAsync(string projectId, string env, CancellationToken ct);
    /// <summary>
    /// Returns the names from the given set that exist in this env. A caller wanting the missing
    /// ones takes the difference against its own input.
    /// </summary>
    Task<IReadOnlyList<string>> ListNamesPresentAsync(string projectId, string env, IReadOnlyCollection<string> names, CancellationToken ct);
    Task<IReadOnlyList<string>> ListAllNamesAsync(string projectId, string env, CancellationToken ct);
    Task<Secret?> FindAsync(string projectId, string env, string secretId, CancellationToken ct);
    /// <summary>
    /// Same pattern as SlugExistsAsync: checking a name then calling AddAsync is two calls. A
    /// concurrent add of the same name is not excluded by this check alone.
    /// </summary>
    Task<bool> NameExistsAsync(string projectId, string env, string name, CancellationToken ct);
    Task AddAsync(Secret secret, CancellationToken ct);
    /// <summary>Upsert a full secret row (new bumped version, new updated_at). Used by PATCH.</summary>
    Task UpdateAsync(Secret secret, CancellationToken ct);
    Task RemoveAsync(Secret secret, CancellationToken ct);
}

/// <summary>
/// Rows are keyed by function id, env and name, with no project id anywhere in the contract.
/// Project scoping must be settled before calling in.
/// </summary>
public interface IEnvVarOverrideStore
{
    /// <summary>Active overrides for a function at env; null on a global row means "use the merged baseline".</summary>
    Task<IReadOnlyList<EnvVarOverride>> ListForFunctionAsync(string functionId, string env, CancellationToken ct);
    /// <summary>Server-side name filter overload — used by <c>FunctionSecretsReader</c> on the hydration hot path.
    /// A Cloud Run env-var cap (~100) means a script with hundreds of catalog secrets per env would
    /// silently strip both the secret bindings and the dispatcher itself. Filter at the query so the
    /// result-set size is bounded by the caller's request.</summary>
    Task<IReadOnlyList<EnvVarOverride>> ListForFunctionAsync(string functionId, string env, IReadOnlyCollection<string> names, CancellationToken ct);
    /// <summary>Bulk variant — same filter for a set of function ids in one Mongo round trip.</summary>
    Task<IReadOnlyList<EnvVarOverride>> ListForFunctionsAsync(IReadOnlyCollection<string> functionIds, string env, CancellationToken ct);
    Task<EnvVarOverride?> FindAsync(string functionId, string env, string name, CancellationToken ct);
    /// <summary>
    /// For an existing (function, env, name) row found through FindAsync, use UpdateAsync instead
    /// of adding a second one.
    /// </summary>
    Task AddAsync(EnvVarOverride row, CancellationToken ct);
    /// <summary>Upsert by id; bumps revision + updated_at on the row.</summary>
    Task UpdateAsync(EnvVarOverride row, CancellationToken ct);
    Task RemoveAsync(EnvVarOverride row, CancellationToken ct);
}

/// <summary>
/// Append-only history/attribution port. The five collections it spans are written from both the hot
/// request path (invocation / log-line inserts) and the supervisor's human-action path (deploy /
/// region-membership mutations), so the store is safe under concurrent writers — Mongo is the only
/// implementation today.
/// </summary>
public interface IFunctionHistoryStore
{
    Task AddInvocationAsync(Invocation invocation, CancellationToken ct);
    Task<IReadOnlyList<Invocation>> ListInvocationsAsync(string projectId, InvocationQuery query, CancellationToken ct);
    Task<Invocation?> FindInvocationByRunIdAsync(string projectId, string runId, CancellationToken ct);
    Task AddLogLineAsync(LogLine line, CancellationToken ct);
    Task<IReadOnlyList<LogLine>> ListLogLinesAsync(string projectId, string functionId, LogLineQuery query, CancellationToken ct);
    /// <summary>
    /// Legacy deploys and platform deploys are separate families with separate list, find, add,
    /// update and remove methods. A deploy id from one family is looked up only through that
    /// family's methods.
    /// </summary>
    Task<IReadOnlyList<Deploy>> ListLegacyDeploysAsync(string projectId, DeployQuery query, CancellationToken ct);
    /// <summary>
    /// Takes a plain row count instead of a query object, so no other filter applies beyond the
    /// project.
    /// </summary>
    Task<IReadOnlyList<PlatformDeployment>> ListPlatformDeploysAsync(string projectId, int take, CancellationToken ct);
    Task<Deploy?> FindLegacyDeployAsync(string projectId, string deployId, CancellationToken ct);
    Task<PlatformDeployment?> FindPlatformDeployAsync(string projectId, string deployId, CancellationToken ct);
    /// <summary>Bare lookup by platform deploy id — the ingress reads an immutable deploy id, so the
    /// route's project scoping comes from its stored row rather than from enumeration.</summary>
    Task<PlatformDeployment?> FindPlatformDeployByIdAsync(string deployId, CancellationToken ct);
    /// <summary>Synchronous lookup by platform deploy id — same contract as the bare-id async lookup,
    /// but for hot paths (ingress route expansion sits under an IMemoryCache factory) that would
    /// otherwise pay an async hop per miss just to read one row.</summary>
    PlatformDeployment? FindPlatformDeployById(string deployId);
    /// <summary>Live platform deploys (ACTIVE | DRAINING) of one function slug, optionally excluding one id — the
    /// set the deploy registry holds as "traffic-capable" and the promote path drains.</summary>
    Task<IReadOnlyList<PlatformDeployment>> ListLivePlatformDeploysAsync(string projectId, string slug, string? exceptId, CancellationToken ct);
    /// <summary>Platform deploys whose phase is in <paramref name="phases"/> and whose <c>updated_at</c> predates
    /// the cutoff — the registry cleanup's stale-draft GC pass (deploy ids installed but never finalized).</summary>
    Task<IReadOnlyList<PlatformDeployment>> ListStalePlatformDeploysAsync(IReadOnlyCollection<string> phases, DateTime updatedBefore, CancellationToken ct);
    /// <summary>First live platform deploy for (project, slug, env) carrying <paramref name="tag"/> among ITS tags —
    /// drives run-version resolution (header tag selection + <c>POST /run/{slug}?deployId=&amp;tag=</c>).</summary>
    Task<PlatformDeployment?> FindLivePlatformDeployByTagAsync(string projectId, string slug, string env, string tag, CancellationToken ct);
    Task AddPlatformDeployAsync(PlatformDeployment deployment, CancellationToken ct);
    Task UpdatePlatformDeployAsync(PlatformDeployment deployment, CancellationToken ct);
    /// <summary>
    /// exceptDeployId lets a promote path list the other live deploys of an env while leaving out
    /// the one being promoted. This mirrors the exceptId on ListLivePlatformDeploysAsync.
    /// </summary>
    Task<IReadOnlyList<Deploy>> ListLiveLegacyDeploysAsync(string projectId, string env, string? exceptDeployId, CancellationToken ct);
    /// <summary>
    /// No project or env parameter, so this returns draining legacy deploys across every project.
    /// </summary>
    Task<IReadOnlyList<Deploy>> ListDrainingLegacyDeploysAsync(CancellationToken ct);
    Task AddLegacyDeployAsync(Deploy deploy, CancellationToken ct);
    Task UpdateLegacyDeployAsync(Deploy deploy, CancellationToken ct);
    Task RemoveLegacyDeployAsync(Deploy deploy, CancellationToken ct);
    Task RemovePlatformDeployAsync(PlatformDeployment deployment, CancellationToken ct);
}

/// <summary>Ingress-filled replica capacity rows. Reads are fail-open by callers; writes land here.</summary>
public interface IReplicaStore
{
    /// <summary>Shard-filtered replicas for the lease poll — env by default (unparsable ids tolerated, never throw).</summary>
    Task<IReadOnlyList<Replica>> ListUpForFunctionAsync(string projectId, string env, string functionId, CancellationToken ct);
    /// <summary>One Mongo call for many functions in an env (lease poll's callers).</summary>
    Task<IReadOnlyList<Replica>> ListUpForFunctionsAsync(string projectId, string env, IReadOnlyCollection<string> functionIds, CancellationToken ct);
    /// <summary>Every replica row the project has, empty or not (the health surface buckets by function).</summary>
    Task<IReadOnlyList<Replica>> ListByProjectAsync(string projectId, CancellationToken ct);
    /// <summary>
    /// Writes a batch in one call. Pass an already filtered collection rather than looping
    /// UpdateAsync.
    /// </summary>
    Task UpdateManyAsync(IReadOnlyCollection<Replica> replicas, CancellationToken ct);
    /// <summary>Filtered list for the ingress-visibility REST surface.</summary>
    Task<IReadOnlyList<Replica>> ListAsync(string projectId, ReplicasFilter filter, CancellationToken ct);
    Task<Replica?> GetAsync(string projectId, string replicaId, CancellationToken ct);
    Task UpdateAsync(Replica replica, CancellationToken ct);
    /// <summary>Retire an env's replica rows; returns the number of rows removed.</summary>
    Task<int> DeleteEnvAsync(string projectId, string env, CancellationToken ct);
}

/// <summary>
/// Compare-and-set claims for cron / event schedules. The supervisor ticks every dispatch pod on the globally
/// due function list; the winning token is the single writer of that trigger's next fire time.
/// </summary>
public interface IScheduledTriggerStore
{
    /// <summary>
    /// Compare-and-set. Pass expectedNextFireAt exactly as read from the due list; a stale value
    /// makes the claim lose rather than fire twice. Example: two pods both read next fire at T and
    /// both ask to move it to T+5 min. The first to land gets true and fires; the second gets false
    /// and must skip.
    /// </summary>
    Task<bool> TryAdvanceAsync(string functionId, string triggerId, DateTime? expectedNextFireAt, DateTime? nextFireAt, CancellationToken ct);
    /// <summary>Lazy run-history writer — inserts a “Run” row for a fire. Production only.</summary>
    Task RecordFireAsync(string functionId, string triggerId, DateTime firedAt, string status, double durationS, CancellationToken ct);
}

/// <summary>Fired after a committed, non-draft, matching data mutation with the trigger's input already built;
/// the host copies the pending rows into a fresh data-hook run out-of-band (bounded executors +
/// holder-tagged idempotency keys), so the business transaction commits before any run can start, never waits
/// on the run's return value, and no run can be skipped by a crash between publish paths.</summary>
public interface IDataHookObserver
{
    /// <summary>
    /// Returns void and is synchronous, so a caller cannot await or observe a hook run from here.
    /// Runs start out-of-band after the commit.
    /// </summary>
    void Observe(VelbeTec.Platform.Application.Abstractions.RecordChangeEvent e);
}

public interface ILiveReplicaResolver
{
    /// <summary>
    /// Takes the loaded function rows rather than ids. The result is limited to those functions
    /// within one project and env.
    /// </summary>
    Task<IReadOnlyList<Replica>> ResolveAsync(string projectId, string env, IReadOnlyCollection<CloudFunction> functions, CancellationToken ct);
}

/// <summary>An enabled, non-draft <c>data</c> trigger's enough to run it once on commit — the function row plus
/// which trigger fired and on which collection. Plain data so the Mongo adapter can hand it back without
/// depending on the contract type's internals.</summary>
public sealed record DataHookTarget(CloudFunction Function, string TriggerId, string Collection);

/// <summary>
/// Port for the runtime data path to enumerate every project's data triggers. Kept narrow so the host
/// publisher can poll for the current set every 60s without taking a dependency on the broader
/// <see cref="ICloudFunctionStore"/> contract surface.
/// </summary>
public interface IDataTriggerSource
{
    /// <summary>
    /// No project parameter: this is every project's set in one call. Each target carries a single
    /// trigger id and collection, so results are per trigger, not per function.
    /// </summary>
    Task<IReadOnlyList<DataHookTarget>> ListEnabledDataTriggersAsync(CancellationToken ct);
}

public interface IFunctionSecretsReader
{
    /// <summary>Hydrate one function for <paramref name="env"/>: delegate secret bindings + managed dispatcher env vars (every slug's env vars live in its project's Settings script).</summary>
    Task<FunctionSecretsResponse> ReadForFunctionAsync(string functionId, string projectId, string env, CancellationToken ct);
}

/// <summary>Promotes a platform deploy for the listed functions of a project.</summary>
public interface IDeployPromotionService
{
    /// <summary>
    /// Only the listed function ids are promoted. The returned deployment reflects the promoted
    /// row.
    /// </summary>
    Task<PlatformDeployment> PromoteAsync(string projectId, string deployId, IReadOnlyList<string> functionIds, CancellationToken ct);
}

/// <summary>Dead-letter events of a function's triggers: list, reset the attempt counter for a retry, or drop.</summary>
public interface IDlqEventStore
{
    /// <summary>
    /// triggerId is optional; pass it to narrow the list to one trigger of the function.
    /// </summary>
    Task<IReadOnlyList<DlqEvent>> ListAsync(string projectId, string functionId, string? triggerId, CancellationToken ct);
    /// <summary>
    /// Returns a count, so a caller can compare it with eventIds.Count to see how many ids actually
    /// matched.
    /// </summary>
    Task<int> ResetAttemptsAsync(string projectId, string functionId, IReadOnlyCollection<string> eventIds, CancellationToken ct);
    /// <summary>
    /// Also returns a count, compared the same way as ResetAttemptsAsync.
    /// </summary>
    Task<int> DropAsync(string projectId, string functionId, IReadOnlyCollection<string> eventIds, CancellationToken ct);
}

/// <summary>
/// Project-scoped infrastructure metadata — the role the legacy <c>services</c> Mongo collection played,
/// minus the gateway-ingress fields (route names, backend-service name) the GKE-era supervisor needed.
/// Backs the (currently admin-only) <c>/api/v2/projects/{p}/infra</c> endpoint.
/// </summary>
public interface IPlatformInfraStore
{
    /// <summary>All registered regions.</summary>
    Task<IReadOnlyList<Region>> ListRegionsAsync(CancellationToken ct);
    Task<Region?> FindRegionAsync(string regionId, CancellationToken ct);
    /// <summary>Update an existing region by id; returns whether a row matched.</summary>
    Task<bool> UpdateRegionAsync(Region region, CancellationToken ct);
    /// <summary>Insert any of <paramref name="regions"/> whose id isn't already present; returns the count actually written.</summary>
    Task<int> InsertMissingRegionsAsync(IReadOnlyList<Region> regions, CancellationToken ct);
    /// <summary>
    /// Keyed by project id alone and returns a single row, so each project has at most one repo
    /// here.
    /// </summary>
    Task<Repo?> FindRepoAsync(string projectId, CancellationToken ct);
    Task UpsertRepoAsync(Repo repo, CancellationToken ct);
    /// <summary>The project's currently-claimed local-development workers (live row per <see cref="LocalDevSession.Id"/>) — the local-development surface of the project health page.</summary>
    Task<IReadOnlyList<LocalDevSession>> ListLocalDevSessionsAsync(string projectId, CancellationToken ct);
    /// <summary>Drop one claimed-session row — the operator's "remove stale session" primitive for the odd case where a worker died without its handle releasing the claim (the normal guards are claim fencing plus the worker's own heartbeat-health exit). Hint deletion, not business state: a stray session surfacing on the next list page is self-evident, and racing a worker's own release is benign. Returns whether a row was removed.</summary>
    Task<bool> RemoveLocalDevSessionAsync(string projectId, string sessionId, CancellationToken ct);
}
