/*
 * Sits in the HTTP pipeline to renew an expired or rejected session once and replay the failed
 * request. A refresh is attempted on a 401, on a 409 whose body contains token_slug_stale, or on a
 * 403 whose body mentions "requested project". The retry carries the new Bearer token and the
 * configured project slug. A replay needs its body to be rebuildable: from a factory in the
 * request options, from a buffer taken before sending, or because there is no body. A process-wide
 * semaphore serializes refreshes, and every response is checked for a server-reported slug change,
 * which is saved to config.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using VelbeTec.Platform.Cli.Configuration;

namespace VelbeTec.Platform.Cli.Client;

/// <summary>
/// Renews the session once when the API rejects the token (401, a stale token
/// slug on 409, or a project-access 403) and replays the request with the new
/// credentials. Also persists a project slug the server reports as redirected.
/// </summary>
internal sealed class SessionRefreshHandler : DelegatingHandler
{
    /// <summary>
    /// Cap of 1,048,576 bytes on a body with a known length that may be buffered for a replay.
    /// </summary>
    internal const long MaxBufferedRetryBytes = 1024 * 1024;

    /// <summary>Request option carrying a factory that recreates the body for a replay.</summary>
    public static readonly HttpRequestOptionsKey<Func<HttpContent>> ContentFactoryOption =
        new("velbetec.retry-content-factory");

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// Static, so one refresh at a time across every handler instance in the process.
    /// </summary>
    private static readonly SemaphoreSlim RefreshGate = new(1, 1);

    private readonly CliConfig _cfg;
    private readonly Func<CancellationToken, Task<bool>>? _refreshOverride;

    public SessionRefreshHandler(CliConfig cfg) : base(new HttpClientHandler())
    {
        _cfg = cfg;
    }

    /// <summary>
    /// When refreshOverride is set, it replaces RefreshOnceAsync entirely, including the gate and
    /// the stale-token check.
    /// </summary>
    internal SessionRefreshHandler(CliConfig cfg, HttpMessageHandler inner,
        Func<CancellationToken, Task<bool>>? refreshOverride = null) : base(inner)
    {
        _cfg = cfg;
        _refreshOverride = refreshOverride;
    }

    /// <summary>Known-size bodies up to the cap, and bodies that are neither streams nor multipart, can be buffered for a replay.</summary>
    internal static bool CanBufferForRetry(HttpContent content)
    {
        // A declared length decides alone: a 2,097,152-byte body returns false and a 500-byte body
        // returns true, whatever the content type.
        if (content.Headers.ContentLength is long length)
            return length <= MaxBufferedRetryBytes;
        // With no known length, only streams and multipart are refused.
        return content is not (StreamContent or MultipartContent);
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var contentFactory = request.Options.TryGetValue(ContentFactoryOption, out var factory) ? factory : null;
        // Prefers the token actually on the request, so RefreshOnceAsync can tell whether another
        // caller has already replaced it.
        var tokenUsedForRequest = request.Headers.Authorization?.Parameter ?? _cfg.AccessToken;

        var buffered = false;
        // Buffering must happen before the first send, because the original body may not be
        // readable again afterwards.
        if (contentFactory is null && request.Content is not null && CanBufferForRetry(request.Content))
        {
            await request.Content.LoadIntoBufferAsync(ct);
            buffered = true;
        }

        var response = await base.SendAsync(request, ct);
        PersistSlugRedirect(response);

        // Responses from auth endpoints are returned as they are, so a failed login or refresh
        // call does not trigger another refresh.
        var isAuthCall = request.RequestUri?.AbsolutePath
            .StartsWith("/api/v1/auth", StringComparison.OrdinalIgnoreCase) ?? false;
        if (string.IsNullOrWhiteSpace(_cfg.RefreshToken) || isAuthCall)
            return response;

        // The body checks run only for their own status code; both buffer the response so the
        // caller can still read it.
        var needsRefresh = response.StatusCode == HttpStatusCode.Unauthorized
            || (response.StatusCode == HttpStatusCode.Conflict && await IsTokenSlugStaleAsync(response, ct))
            || (response.StatusCode == HttpStatusCode.Forbidden && await IsProjectAccessForbiddenAsync(response, ct));
        if (!needsRefresh)
            return response;

        // An unbuffered stream or multipart body without a factory cannot be resent, so the
        // rejection is returned unchanged.
        var canReplay = request.Content is null || contentFactory is not null || buffered;
        if (!canReplay)
            return response;

        // If the refresh fails, the original response is returned and is not disposed.
        if (!await RefreshAsync(tokenUsedForRequest, ct))
            return response;

        response.Dispose();

        var retry = new HttpRequestMessage(request.Method, request.RequestUri);
        foreach (var header in request.Headers)
        {
            // These two headers are rebuilt from the refreshed config below, while headers such as
            // X-Env are copied over.
            if (string.Equals(header.Key, "Authorization", StringComparison.OrdinalIgnoreCase)
                || string.Equals(header.Key, "X-Project-Slug", StringComparison.OrdinalIgnoreCase))
                continue;
            retry.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        retry.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _cfg.AccessToken);
        if (!string.IsNullOrWhiteSpace(_cfg.ProjectSlug))
            retry.Headers.TryAddWithoutValidation("X-Project-Slug", _cfg.ProjectSlug);

        if (contentFactory is not null)
        {
            retry.Content = contentFactory();
        }
        else if (request.Content is not null)
        {
            // Reads the buffer filled before the first send; only Content-Type is carried onto the
            // new content.
            var body = await request.Content.ReadAsByteArrayAsync(ct);
            retry.Content = new ByteArrayContent(body);
            if (request.Content.Headers.ContentType is not null)
                retry.Content.Headers.ContentType = request.Content.Headers.ContentType;
        }

        // The replay happens once: its result is returned whatever its status, with no second
        // refresh.
        var retried = await base.SendAsync(retry, ct);
        PersistSlugRedirect(retried);
        return retried;
    }

    private Task<bool> RefreshAsync(string? tokenUsedForRequest, CancellationToken ct) =>
        _refreshOverride?.Invoke(ct)
        ?? RefreshOnceAsync(tokenUsedForRequest, () => _cfg.AccessToken, TryRefreshAsync, ct);

    /// <summary>
    /// Serializes refreshes: when another caller already replaced the token the
    /// request was sent with, that counts as a successful refresh.
    /// </summary>
    internal static async Task<bool> RefreshOnceAsync(string? tokenUsedForRequest, Func<string?> currentToken,
        Func<CancellationToken, Task<bool>> refresh, CancellationToken ct)
    {
        await RefreshGate.WaitAsync(ct);
        try
        {
            var current = currentToken();
            // Example: the request was sent with token A and the config now holds B, so another
            // caller has already refreshed and this returns true without a network call.
            if (!string.IsNullOrWhiteSpace(tokenUsedForRequest)
                && !string.IsNullOrWhiteSpace(current)
                && !string.Equals(tokenUsedForRequest, current, StringComparison.Ordinal))
                return true;

            return await refresh(ct);
        }
        finally
        {
            RefreshGate.Release();
        }
    }

    private static async Task<bool> IsTokenSlugStaleAsync(HttpResponseMessage response, CancellationToken ct)
    {
        if (response.Content is null)
            return false;
        // Buffered so the body remains readable for whoever receives the response.
        await response.Content.LoadIntoBufferAsync(ct);
        var body = await response.Content.ReadAsStringAsync(ct);
        return body.Contains("token_slug_stale", StringComparison.Ordinal);
    }

    private static async Task<bool> IsProjectAccessForbiddenAsync(HttpResponseMessage response, CancellationToken ct)
    {
        if (response.Content is null)
            return false;
        await response.Content.LoadIntoBufferAsync(ct);
        var body = await response.Content.ReadAsStringAsync(ct);
        return IsProjectAccessForbidden(response.StatusCode, body);
    }

    /// <summary>
    /// Example: a 403 with body "no access to the requested project" matches, while a 403 with an
    /// empty body does not.
    /// </summary>
    internal static bool IsProjectAccessForbidden(HttpStatusCode status, string? body) =>
        status == HttpStatusCode.Forbidden
        && !string.IsNullOrEmpty(body)
        && body.Contains("requested project", StringComparison.OrdinalIgnoreCase);

    private void PersistSlugRedirect(HttpResponseMessage response)
    {
        if (!response.Headers.TryGetValues("X-Slug-Redirected", out var values))
            return;

        var slug = values.FirstOrDefault();
        // Only the first header value is used, and an unchanged slug causes no save.
        if (string.IsNullOrWhiteSpace(slug) || string.Equals(slug, _cfg.ProjectSlug, StringComparison.Ordinal))
            return;

        // The in-memory slug is updated even if the save below fails.
        _cfg.ProjectSlug = slug;
        try
        {
            _cfg.Save();
        }
        catch
        {
            // Persisting the redirect is best effort.
        }
    }

    private async Task<bool> TryRefreshAsync(CancellationToken ct)
    {
        try
        {
            // Uses a separate client without this handler, so the refresh call cannot loop back
            // into a refresh.
            using var http = new HttpClient { BaseAddress = new Uri(_cfg.ResolvedApiUrl) };
            // Web serializer defaults write the property as refreshToken.
            using var resp = await http.PostAsJsonAsync("/api/v1/auth/refresh", new { _cfg.RefreshToken }, Json, ct);
            if (!resp.IsSuccessStatusCode)
                return false;

            var tokens = await resp.Content.ReadFromJsonAsync<TokenPairResponse>(Json, ct);
            if (tokens is null || string.IsNullOrWhiteSpace(tokens.AccessToken))
                return false;

            _cfg.AccessToken = tokens.AccessToken;
            _cfg.RefreshToken = tokens.RefreshToken;
            // New tokens are saved so later commands reuse them.
            _cfg.Save();
            return true;
        }
        catch
        {
            // Any network, parse or save error counts as a failed refresh, and the caller then
            // returns the original response.
            return false;
        }
    }
}
