using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using VelbeTec.Platform.Cli.Configuration;
using VelbeTec.Platform.Cli.Output;

namespace VelbeTec.Platform.Cli.Client;

/// <summary>
/// Authenticated client for the Platform API (context/design/velbetec-cli.md §2.1). Relative paths
/// hit the shared <c>/api/v1</c> surface; the client credential and the work environment both
/// travel as headers. Non-2xx responses are thrown as a labelled <see cref="CliError"/>; a 401 is
/// labelled distinctly from a scope refusal (403) by the server's own error body.
/// </summary>
public sealed class PlatformApiClient
{
    private readonly HttpClient _http;

    public PlatformApiClient(CliConfig config, string? env = null)
    {
        // The SessionRefreshHandler is the only handler on this client, so every request goes
        // through it before reaching the network.
        _http = new HttpClient(new SessionRefreshHandler(config)) { BaseAddress = new Uri(config.ResolvedApiUrl) };
        // Identity headers are attached once as defaults on the HttpClient, so every request from
        // this instance carries them. Per-request X-Env headers are added alongside these.
        PlatformAuth.AttachIdentity(_http, config, env);
    }

    // Injectable for tests (WebApplicationFactory's handler + the configured identity headers).
    internal PlatformApiClient(HttpMessageHandler handler, CliConfig config, string? env = null)
    {
        // The given handler replaces SessionRefreshHandler, so tests run without session refresh
        // but still get the same identity headers.
        _http = new HttpClient(handler) { BaseAddress = new Uri(config.ResolvedApiUrl) };
        PlatformAuth.AttachIdentity(_http, config, env);
    }

    public Task<MeResponse?> WhoAmIAsync(CancellationToken ct)
        => GetAsync<MeResponse>("/api/v1/me", ct);
    
    public Task<PlatformFunctionDto[]> ListFunctionsAsync(CancellationToken ct)
        => GetAsync<PlatformFunctionDto[]>("/api/v1/platform-functions", ct);

    public async Task<JsonDocument> GetSchemaOverviewAsync(string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, "/api/v1/schema");
        // X-Env is set on each request because the environment chosen for this call can differ
        // from the one passed to the constructor.
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        // The caller owns the returned JsonDocument and must dispose it.
        return await JsonDocument.ParseAsync(await resp.Content.ReadAsStreamAsync(ct), cancellationToken: ct);
    }

    private async Task<T?> GetAsync<T>(string path, CancellationToken ct)
    {
        using var resp = await _http.GetAsync(path, ct);
        await ThrowOnFailureAsync(resp, ct);
        // This returns null when the body is the JSON literal null; the callers pass that null
        // through.
        return await resp.Content.ReadFromJsonAsync<T>(JsonOptions, ct);
    }

    /// <summary>The §5.2 deployment detail, or null when the server doesn't know the id (404) —
    /// the deploy path keeps polling rather than treating a 404 as terminal (§5.3).</summary>
    public async Task<DeploymentInfo?> GetDeploymentAsync(string deploymentId, CancellationToken ct)
    {
        using var resp = await _http.GetAsync($"/api/v1/deployments/{Uri.EscapeDataString(deploymentId)}", ct);
        // A 404 returns null so a poll can keep waiting for a deployment the server has not
        // recorded yet; every other failure status still throws.
        if (resp.StatusCode == HttpStatusCode.NotFound) return null;
        await ThrowOnFailureAsync(resp, ct);
        return await resp.Content.ReadFromJsonAsync<DeploymentInfo>(JsonOptions, ct);
    }

    public async Task<CliDeployDto[]> ListDeploysAsync(CancellationToken ct)
    {
        var page = await GetAsync<CliPage<CliDeployDto>>("/api/v1/function-deploys", ct);
        // The deploy list comes paged; only the first page's Data is returned, and a null page or
        // null Data becomes an empty array.
        return page?.Data ?? [];
    }

    public async Task<bool> DeleteFunctionAsync(string slug, CancellationToken ct)
    {
        using var resp = await _http.DeleteAsync($"/api/v1/platform-functions/{Uri.EscapeDataString(slug)}", ct);
        // 204 and any other success status both return true; only 404 returns false, meaning the
        // function was already gone.
        if (resp.StatusCode == HttpStatusCode.NoContent) return true;
        if (resp.StatusCode == HttpStatusCode.NotFound) return false;
        await ThrowOnFailureAsync(resp, ct);
        return true;
    }

    public async Task<SlugRegenerateResponse> RegenerateOrgSlugAsync(string orgSlug, SlugRegenerateBody body, CancellationToken ct)
    {
        using var resp = await _http.PostAsJsonAsync(
            $"/api/v1/orgs/{Uri.EscapeDataString(orgSlug)}:regenerate-slug", body, JsonOptions, ct);
        await ThrowOnFailureAsync(resp, ct);
        // The null-forgiving operator assumes a success response always has a body; a JSON null
        // body would pass through as null despite the non-null return type.
        return (await resp.Content.ReadFromJsonAsync<SlugRegenerateResponse>(JsonOptions, ct))!;
    }

    public async Task<SlugRegenerateResponse> RegenerateProjectSlugAsync(string orgSlug, string projectSlug,
        SlugRegenerateBody body, CancellationToken ct)
    {
        using var resp = await _http.PostAsJsonAsync(
            $"/api/v1/orgs/{Uri.EscapeDataString(orgSlug)}/projects/{Uri.EscapeDataString(projectSlug)}:regenerate-slug",
            body, JsonOptions, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<SlugRegenerateResponse>(JsonOptions, ct))!;
    }

    public async Task<PlatformSecretDto[]> ListSecretsAsync(string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, "/api/v1/function-secrets");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        // A null response or a missing Data property both become an empty array, so callers never
        // get null.
        return (await resp.Content.ReadFromJsonAsync<SecretListResponse>(JsonOptions, ct))?.Data ?? [];
    }

    public async Task CreateSecretAsync(string env, string name, string value, string? description, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, "/api/v1/function-secrets")
        {
            Content = JsonContent.Create(new SecretInputBody(name, value, description), options: JsonOptions),
        };
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
    }

    public async Task SetSecretValueAsync(string env, string secretId, string value, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Put, $"/api/v1/function-secrets/{Uri.EscapeDataString(secretId)}")
        {
            Content = JsonContent.Create(new SetSecretBody(value, null), options: JsonOptions),
        };
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
    }

    /// <summary>Deletes a secret, surfacing the RFC 7807 body on a 409 (still referenced by a
    /// configuration) so the caller can remediate rather than seeing a bare failure.</summary>
    public async Task<(bool Ok, int Status, string? ProblemBody)> DeleteSecretAsync(string env, string secretId, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Delete, $"/api/v1/function-secrets/{Uri.EscapeDataString(secretId)}");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        // Only 204 counts as success; any other status, including other 2xx codes, comes back as
        // (false, status, raw body) so the caller can show a 409 problem body. Nothing is thrown
        // on failure here.
        if (resp.StatusCode == HttpStatusCode.NoContent) return (true, 204, "");
        // The body is read as a raw string and not parsed, so a non-JSON error page still reaches
        // the caller unchanged.
        var body = await resp.Content.ReadAsStringAsync(ct);
        return (false, (int)resp.StatusCode, body);
    }

    public async Task<PlatformFunctionDto> ResolveFunctionAsync(string slug, string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, "/api/v1/platform-functions");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        var all = await resp.Content.ReadFromJsonAsync<PlatformFunctionDto[]>(JsonOptions, ct) ?? [];
        // Slug matching is ordinal and case-sensitive, so "Api" does not match "api".
        var match = all.FirstOrDefault(f => string.Equals(f.Slug, slug, StringComparison.Ordinal));
        if (match is not null) return match;
        // The known slugs are sorted ordinally so the error hint lists them in a stable order from
        // run to run.
        var known = all.Select(f => f.Slug).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        throw new CliError(
            $"no function with slug '{slug}' in this project",
            known.Length == 0 ? "no functions are provisioned" : $"known slugs: {string.Join(", ", known)}",
            "list what exists with `velbetec functions list`.", "function_not_found", 1);
    }

    public async Task<CliRoomConfigurationDto?> GetRoomConfigAsync(string functionId, string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, $"/api/v1/functions/{Uri.EscapeDataString(functionId)}/room-config");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        // A 404 means no room configuration is set and returns null. Any other failure throws.
        if (resp.StatusCode == HttpStatusCode.NotFound) return null;
        await ThrowOnFailureAsync(resp, ct);
        return await resp.Content.ReadFromJsonAsync<CliRoomConfigurationDto>(JsonOptions, ct);
    }

    public async Task<CliRoomConfigurationDto> SetRoomConfigAsync(string functionId, string env, CliRoomConfigurationPutBody body, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Put, $"/api/v1/functions/{Uri.EscapeDataString(functionId)}/room-config")
        {
            Content = JsonContent.Create(body, options: JsonOptions),
        };
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliRoomConfigurationDto>(JsonOptions, ct))!;
    }

    public async Task DeleteRoomConfigAsync(string functionId, string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Delete, $"/api/v1/functions/{Uri.EscapeDataString(functionId)}/room-config");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
    }

    // -- world-map ------------------------------------------------------------------------------
    // The platform's function-config surface (context/design/world-map-distribution.md §2.2), env-scoped per
    // the shared convention. These read/write the SAME published blob the SDK fallback and the
    // edge runtime serve — there is one surface, not a CLI-shaped copy of it.

    /// <summary>Every world-map in the project/env — the invalidation poll reads one whole
    /// (versionHash, activeContentHash) page (§2.2). Chained onto the `verified-env` membership gate.</summary>
    public async Task<JsonElement> ListWorldMapsAsync(string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, "/api/v1/world-maps");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        // A JSON null body comes back as an element of kind Null.
        return await resp.Content.ReadFromJsonAsync<JsonElement>(JsonOptions, ct);
    }

    /// <summary>The function's world-map, parsed (manifest + versionHash + activeContentHash), or
    /// null when none is configured (404) — run-from-config's exists-check before deciding create
    /// vs update (§3.6).</summary>
    public async Task<CliWorldMapResult?> GetWorldMapAsync(string functionId, string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, $"/api/v1/functions/{Uri.EscapeDataString(functionId)}/world-map");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        // A 404 means no world-map is configured and returns null, which lets the caller choose
        // between create and update.
        if (resp.StatusCode == HttpStatusCode.NotFound) return null;
        await ThrowOnFailureAsync(resp, ct);
        // A read never reports a creation, so the created flag is always false here.
        return new CliWorldMapResult(await resp.Content.ReadFromJsonAsync<JsonElement>(JsonOptions, ct), false);
    }

    /// <summary>Upserts the function's world-map manifest, byte-preserved as <paramref name="manifestJson"/>
    /// — the edited `.worldmap.json` file IS the API body, never a re-serialized model (§5.2).
    /// 201 created / 200 replaced; 409 <code>is_map_blob_conflict</code> naming
    /// expectedActiveContentHash + actualVersionHash.</summary>
    public async Task<CliWorldMapResult> PutWorldMapAsync(string functionId, string env, string manifestJson, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Put, $"/api/v1/functions/{Uri.EscapeDataString(functionId)}/world-map")
        {
            Content = new StringContent(manifestJson, System.Text.Encoding.UTF8, "application/json"),
        };
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        var body = await resp.Content.ReadFromJsonAsync<JsonElement>(JsonOptions, ct);
        // Created (201) marks a new map; any other success status, such as 200, is reported as a
        // replace.
        return new CliWorldMapResult(body, resp.StatusCode == HttpStatusCode.Created);
    }

    /// <summary>Removes a function's world-map outright; returns false on already-absent (404,
    /// idempotent). The build-mode-neutral low-level verb — `--build-mode ci`/`both` deploy
    /// flows batch their deletes into one ci-trigger hop instead (§3.7).</summary>
    public async Task<bool> DeleteWorldMapAsync(string functionId, string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Delete, $"/api/v1/functions/{Uri.EscapeDataString(functionId)}/world-map");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        // Deleting a map that is already absent returns false and does not throw, so repeating the
        // delete is harmless.
        if (resp.StatusCode == HttpStatusCode.NotFound) return false;
        await ThrowOnFailureAsync(resp, ct);
        return true;
    }

    /// <summary>Recent persisted Function logs (<code>cli-parity-slice.md</code> §3.1 — oldest-first,
    /// a Loki-style query surface that covers functions created by either the CLI or the console).
    /// The backend disciplines the window: an un-sinced, un-bounded query returns the newest N
    /// rather than the whole retention period. <paramref name="since"/> lower-bounds by receipt
    /// timestamp (the follow loop's cursor); <paramref name="level"/> filters by severity.</summary>
    public async Task<CliPage<CliLogLineDto>> GetFunctionLogsAsync(string functionId, string env,
        int? tail, DateTime? since, string? level, CancellationToken ct)
    {
        // Query string (limit=N&from=...): a leading '?' + '&'-joins
        // (System.Uri.EscapeDataString percent-encodes the ISO-8601 timestamp's ':'/'+').
        var query = new List<string>();
        // A tail of null, zero or a negative value adds no limit, and the backend then picks its
        // own default window.
        if (tail is > 0) query.Add($"limit={tail.Value}");
        // The round-trip "o" format keeps the DateTime's Kind: a UTC value ends in "Z" and a local
        // one in an offset such as "+02:00". EscapeDataString percent-encodes the ':' and '+' so
        // they survive in the query string.
        if (since is not null) query.Add("from=" + Uri.EscapeDataString(since.Value.ToString("o")));
        // An empty or whitespace-only level is left out rather than sent as "level=".
        if (!string.IsNullOrWhiteSpace(level)) query.Add("level=" + Uri.EscapeDataString(level));
        var path = $"/api/v1/functions/{Uri.EscapeDataString(functionId)}/logs"
            + (query.Count > 0 ? "?" + string.Join("&", query) : "");
        using var req = new HttpRequestMessage(HttpMethod.Get, path);
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliPage<CliLogLineDto>>(JsonOptions, ct))!;
    }

    /// <summary>Declares a platform Function on the web's own public surface
    /// (<c>POST /api/v1/functions</c>) — the same call the console wizard's /functions/new
    /// (+ /functions/{slug}/hosting) makes, so a CLI-declared Function surfaces there too,
    /// identically. <paramref name="hostingMode"/>/
    /// <paramref name="executorRun"/> are the Hosting-as-Code desired-state inputs
    /// (<code>context/design/functions-as-code.md</code> §6.5) — stamped at creation so a rehost
    /// manifest aimed at this function derives cleanly rather than needing a follow-up rehost.</summary>
    public async Task<CliDeclaredFunctionDto> DeclareFunctionAsync(string name, string slug, string kind,
        string runtime, string? description, string[] secrets, Dictionary<string, string> envVars,
        string env, CancellationToken ct, string? hostingMode = null, string? executorRun = null)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, "/api/v1/functions")
        {
            Content = JsonContent.Create(new CliDeclareFunctionBody(name, slug, kind, runtime,
                description, secrets, envVars, hostingMode, executorRun), options: JsonOptions),
        };
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliDeclaredFunctionDto>(JsonOptions, ct))!;
    }

    /// <summary>Re-publishes a function's own latest artifact as a new immutable desired-state
    /// version (<c>POST /api/v1/functions/{id}:redeploy</c>) — the same call the web's Deploy
    /// Now button makes. <code>context/design/app-hosting-runtime.md</code> §12.4 — the resulting Deploy's
    /// <c>appInstances[]</c> is what a wait-for-ready poll reads.</summary>
    public async Task<CliDeployDto> RedeployFunctionAsync(string functionId, string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, $"/api/v1/functions/{Uri.EscapeDataString(functionId)}:redeploy");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliDeployDto>(JsonOptions, ct))!;
    }

    /// <summary>Re-points a function's desired state at a specific prior deploy's artifact
    /// (<c>POST /api/v1/functions/{id}:rollback</c> with <code>{deployId}</code>) — the same body
    /// the web's deploy-history Rollback button posts.
    /// <code>context/design/functions-as-code.md</code> §6.4.</summary>
    public async Task<CliDeployDto> RollbackFunctionAsync(string functionId, string env, string deployId, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, $"/api/v1/functions/{Uri.EscapeDataString(functionId)}:rollback")
        {
            Content = JsonContent.Create(new CliRollbackBody(deployId), options: JsonOptions),
        };
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliDeployDto>(JsonOptions, ct))!;
    }

    /// <summary>Flips a platform Function's enabled flag, function-wide — the same call the
    /// console's Enable/Disable button makes (<code>:enable</code>/<code>:disable</code>). While
    /// disabled, edge routing skips cleanly.
    /// <code>context/design/control-plane-core.md</code> §6.3.1.</summary>
    public async Task<CliFunctionOpsDto> EnableFunctionAsync(string functionId, string env, CancellationToken ct)
        => await PostFunctionOpAsync($"/api/v1/functions/{Uri.EscapeDataString(functionId)}:enable", env, ct);

    public async Task<CliFunctionOpsDto> DisableFunctionAsync(string functionId, string env, CancellationToken ct)
        => await PostFunctionOpAsync($"/api/v1/functions/{Uri.EscapeDataString(functionId)}:disable", env, ct);

    /// <summary>Resizes an App Hosting Function's manual scaling allocation
    /// (<c>POST /api/v1/functions/{id}:scale</c>) — the same call the web's Scaling panel makes.
    /// <code>context/design/application-hosting-and-settings.md</code> §6.6.</summary>
    public async Task<CliFunctionOpsDto> ScaleFunctionAsync(string functionId, string env,
        string policy, int desired, int min, int max, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, $"/api/v1/functions/{Uri.EscapeDataString(functionId)}:scale")
        {
            Content = JsonContent.Create(new CliScaleBody(new CliScaleSpecBody(policy, desired, min, max)), options: JsonOptions),
        };
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliFunctionOpsDto>(JsonOptions, ct))!;
    }

    /// <summary>Shared POST-an-operation body/returns-the-new-ops-dto-shape for enable/disable
    /// — each of those endpoints returns the full Function ops dto, not just a status echo.</summary>
    private async Task<CliFunctionOpsDto> PostFunctionOpAsync(string path, string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, path);
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliFunctionOpsDto>(JsonOptions, ct))!;
    }

    /// <summary>Lists a Function's natural replicas
    /// (<c>GET /api/v1/functions/{id}/replicas</c>) — the same call the web console's
    /// "Running instances" table reads.
    /// <code>context/design/application-hosting-and-settings.md</code> §6.4.</summary>
    public async Task<CliReplicaDto[]> ListReplicasAsync(string functionId, string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, $"/api/v1/functions/{Uri.EscapeDataString(functionId)}/replicas");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliDataList<CliReplicaDto>>(JsonOptions, ct))?.Data ?? [];
    }

    /// <summary>Restarts one natural replica
    /// (<c>POST /api/v1/function-replicas/{id}:restart</c>) — the same call the web's per-row
    /// Restart action makes. The replica falls back to the fleet's Shutting phase while the
    /// executor re-observes it.</summary>
    public async Task<CliReplicaDto> RestartReplicaAsync(string replicaId, string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, $"/api/v1/function-replicas/{Uri.EscapeDataString(replicaId)}:restart");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliReplicaDto>(JsonOptions, ct))!;
    }

    /// <summary>Stops one natural replica
    /// (<c>POST /api/v1/function-replicas/{id}:stop</c>) — the same call the web's per-row Stop
    /// action makes. The replica falls back to the fleet's Shutting phase while
    /// the executor re-observes it.</summary>
    public async Task<CliReplicaDto> StopReplicaAsync(string replicaId, string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, $"/api/v1/function-replicas/{Uri.EscapeDataString(replicaId)}:stop")
        {
            Content = JsonContent.Create(new CliStopReplicaBody(null), options: JsonOptions),
        };
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliReplicaDto>(JsonOptions, ct))!;
    }

    // -- API key management (cli-console-admin-parity.md §3) ---------------------

    public async Task<CliApiKeyDto[]> ListApiKeysAsync(string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, "/api/v1/api-keys");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliPage<CliApiKeyDto>>(JsonOptions, ct))?.Data ?? [];
    }

    public async Task<CliApiKeyWithSecretDto> CreateApiKeyAsync(string env, string name, string type, string? idempotencyKey, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, "/api/v1/api-keys")
        {
            Content = JsonContent.Create(new CliApiKeyCreateBody(name, type), options: JsonOptions),
        };
        req.Headers.Add("X-Env", env);
        // The Idempotency-Key header is sent only when a non-blank key is given. A retry that
        // reuses the same key lets the server recognise the request as a repeat.
        if (!string.IsNullOrWhiteSpace(idempotencyKey))
            req.Headers.Add("Idempotency-Key", idempotencyKey);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliApiKeyWithSecretDto>(JsonOptions, ct))!;
    }

    public async Task<CliApiKeyDto> RevokeApiKeyAsync(string env, string keyId, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, $"/api/v1/api-keys/{Uri.EscapeDataString(keyId)}:revoke");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliApiKeyDto>(JsonOptions, ct))!;
    }

    public async Task<CliApiKeyWithSecretDto> RotateApiKeyAsync(string env, string keyId, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, $"/api/v1/api-keys/{Uri.EscapeDataString(keyId)}:rotate");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliApiKeyWithSecretDto>(JsonOptions, ct))!;
    }

    public async Task<CliApiKeyDto> UndoRevokeApiKeyAsync(string env, string keyId, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, $"/api/v1/api-keys/{Uri.EscapeDataString(keyId)}:undo-revoke");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliApiKeyDto>(JsonOptions, ct))!;
    }

    // -- Server Images + source-build credentials (cli-console-admin-parity.md §6) -----------

    /// <summary>Issues or re-reads the project's source-build credentials — the agent-login-token
    /// used by <c>velbetec login --for-server-images</c>. Null when the server has no deploy login
    /// service configured (503), so the caller can advise how to log in fresh.</summary>
    public async Task<CliServerImageCredentialsDto?> IssueServerImageCredentialsAsync(string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, "/api/v1/server-images:credentials");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        // A 503 is taken to mean the deploy login service is not configured and returns null, so
        // the caller can advise instead of failing. Other failures throw.
        if (resp.StatusCode == HttpStatusCode.ServiceUnavailable) return null;
        await ThrowOnFailureAsync(resp, ct);
        return await resp.Content.ReadFromJsonAsync<CliServerImageCredentialsDto>(JsonOptions, ct);
    }

    /// <summary>Lists the project's registered Server Images (one per repository).</summary>
    public async Task<CliServerImagesDto?> ListServerImagesAsync(string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, "/api/v1/server-images");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return await resp.Content.ReadFromJsonAsync<CliServerImagesDto>(JsonOptions, ct);
    }

    // -- Executors (platform machines) · machine-pools + PoP machines ----------------

    /// <summary>Every machine pool for an executor (its points of presence) —
    /// <c>GET /api/v1/machine-pools/{executorSlug}</c>. A <c>204 No Content</c> (no pools yet) or a
    /// <c>404</c> maps to an empty list rather than a failure.</summary>
    public async Task<IReadOnlyList<CliMachinePoolDto>> ListMachinePoolsAsync(string executorSlug, string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, $"/api/v1/machine-pools/{Uri.EscapeDataString(executorSlug)}");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        // A 204 or 404 here means no pools yet, not a failure, so both return an empty list before
        // ThrowOnFailureAsync could turn the 404 into a CliError.
        if (resp.StatusCode is HttpStatusCode.NoContent or HttpStatusCode.NotFound)
            return [];
        await ThrowOnFailureAsync(resp, ct);
        var body = await resp.Content.ReadAsStringAsync(ct);
        // A 200 with an empty body or a literal JSON null also yields an empty list, because
        // JsonDocument.Parse would throw on an empty string.
        if (string.IsNullOrWhiteSpace(body) || body.Trim() == "null") return [];
        using var doc = JsonDocument.Parse(body);
        // Accepts both shapes: a wrapper object with a "data" array, or a bare array at the root.
        // Any other root shape is passed straight to the deserializer as is.
        var arr = doc.RootElement.ValueKind == JsonValueKind.Object
            && doc.RootElement.TryGetProperty("data", out var data) ? data : doc.RootElement;
        // A JSON null array deserializes to null and is replaced with an empty list.
        return JsonSerializer.Deserialize<List<CliMachinePoolDto>>(arr, JsonOptions) ?? [];
    }

    /// <summary>The machines fronted by one PoP
    /// (<c>GET /api/v1/machine-pools/{executorSlug}/points/{pop}/machines</c>).</summary>
    public async Task<IReadOnlyList<CliPoolMachineDto>> ListPoolMachinesAsync(string executorSlug, string pop, string env, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, $"/api/v1/machine-pools/{Uri.EscapeDataString(executorSlug)}/points/{Uri.EscapeDataString(pop)}/machines");
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        return (await resp.Content.ReadFromJsonAsync<CliDataList<CliPoolMachineDto>>(JsonOptions, ct))?.Data ?? [];
    }

    /// <summary>Creates or replaces a machine pool — <c>PUT /api/v1/machine-pools/{executorSlug}/
    /// points/{pop}</c>, the upsert the console's pool create/edit form drives.</summary>
    public async Task<CliMachinePoolDto?> PutMachinePoolAsync(string executorSlug, string pop, string env,
        CliMachinePoolPutBody body, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Put,
            $"/api/v1/machine-pools/{Uri.EscapeDataString(executorSlug)}/points/{Uri.EscapeDataString(pop)}")
        {
            Content = JsonContent.Create(body, options: JsonOptions),
        };
        req.Headers.Add("X-Env", env);
        using var resp = await _http.SendAsync(req, ct);
        await ThrowOnFailureAsync(resp, ct);
        // The whole body is parsed with no empty check, so an empty success body throws a
        // JsonException here instead of returning null.
        using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
        // The upsert response may wrap the pool in a "pool" property or return it bare; both are
        // read the same way.
        var poolEl = doc.RootElement.TryGetProperty("pool", out var p) ? p : doc.RootElement;
        return JsonSerializer.Deserialize<CliMachinePoolDto>(poolEl, JsonOptions);
    }

    private static async Task ThrowOnFailureAsync(HttpResponseMessage resp, CancellationToken ct)
    {
        if (resp.IsSuccessStatusCode) return;
        // Every non-2xx response turns into an ApiError-built exception with exit code 1. The 404,
        // 503 and 204 checks in other methods must run before this call to take effect.
        throw await ApiError.FromResponseAsync(resp, ct, null, 1);
    }

    /// <summary>
    /// The Web defaults use camelCase names and case-insensitive reads. These options are shared by
    /// every request body and response in this client.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
}
