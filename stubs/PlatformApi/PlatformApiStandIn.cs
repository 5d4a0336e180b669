// Stand-in for the platform API: the host. Builds the in-memory web app (settings, JSON on the wire,
// the session check, problem bodies) and maps the endpoint groups. Tests start it in-process with
// Build(["--urls", "http://127.0.0.1:0", "--StandIn:ApiKey=sk_..."]) and StartAsync.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.FunctionBuild;

namespace VelbeTec.Platform.Stubs.PlatformApi;

/// <summary>
/// Settings (configuration keys; as environment variables use <c>StandIn__ApiKey</c> and so on):
/// <c>StandIn:ApiKey</c> the accepted key, <c>StandIn:ApiKeyEnv</c> its env (dev),
/// <c>StandIn:AccessTokenSeconds</c> access-token lifetime (3600),
/// <c>StandIn:RevokeGraceSeconds</c> how long a revoke can be undone (600),
/// <c>StandIn:RegistryCredentialSeconds</c> registry credential lifetime (3600),
/// <c>StandIn:SchemaFile</c> the schema overview file (schema.json beside the program; "{env}" is replaced by the env),
/// <c>StandIn:Pools</c> seeded machine pools, "slug@pop:machines" separated by ';',
/// <c>StandIn:OrgSlug</c>, <c>StandIn:ProjectSlug</c>, <c>StandIn:OperatorEmail</c>.
/// </summary>
public static class PlatformApiStandIn
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        PropertyNameCaseInsensitive = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>Builds the stand-in; the caller runs or starts it.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var state = new StandInState(builder.Configuration);
        builder.Services.AddSingleton(state);

        var app = builder.Build();
        app.Use(async (ctx, next) =>
        {
            try
            {
                if (ctx.Request.Path.StartsWithSegments("/api/v1") && !ctx.Request.Path.StartsWithSegments("/api/v1/auth"))
                {
                    state.Authenticate(ctx);
                }
                await next();
            }
            catch (DomainException e)
            {
                await WriteProblem(ctx, e.Status, e.Code, e.Title, e.Detail, e.Errors);
            }
            catch (ManifestValidationException e)
            {
                await WriteProblem(ctx, 422, "invalid_manifest", "Invalid manifest", e.Message,
                    e.Errors.Count > 0 ? new Dictionary<string, string[]> { ["platform.json"] = [.. e.Errors] } : null);
            }
            catch (BadHttpRequestException e)
            {
                await WriteProblem(ctx, 400, "bad_request", "Bad request", e.Message, null);
            }
            catch (JsonException e)
            {
                await WriteProblem(ctx, 400, "bad_request", "Bad request", "the body is not valid JSON: " + e.Message, null);
            }
        });

        AuthEndpoints.Map(app, state);
        FunctionEndpoints.Map(app, state);
        ProjectEndpoints.Map(app, state);
        return app;
    }

    /// <summary>An RFC 7807 problem body: title, status, detail, code and the field errors.</summary>
    public static async Task WriteProblem(HttpContext ctx, int status, string code, string title, string? detail,
        IReadOnlyDictionary<string, string[]>? errors)
    {
        if (ctx.Response.HasStarted) return;
        ctx.Response.Clear();
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/problem+json";
        // A body with field errors only also names them in detail, the line a client shows.
        detail ??= errors is null ? null : string.Join("; ", errors.SelectMany(e => e.Value.Select(m => $"{e.Key}: {m}")));
        await JsonSerializer.SerializeAsync(ctx.Response.Body, new Problem("about:blank", title, status, detail, code, errors), Json);
    }

    /// <summary>Reads a JSON body into <typeparamref name="T"/> with the wire's snake_case names.</summary>
    public static async Task<T> Body<T>(HttpRequest req)
        => await JsonSerializer.DeserializeAsync<T>(req.Body, Json)
           ?? throw DomainException.BadRequest("a JSON body is required.");

    /// <summary>Like <see cref="Body{T}"/>, but an empty body reads as null.</summary>
    public static async Task<T?> OptionalBody<T>(HttpRequest req) where T : class
    {
        var text = await new StreamReader(req.Body).ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? null : JsonSerializer.Deserialize<T>(text, Json);
    }

    public static IResult Ok(object? value, int status = 200) => Results.Json(value, Json, statusCode: status);

    private sealed record Problem(
        string Type, string Title, int Status, string? Detail, string Code,
        [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] IReadOnlyDictionary<string, string[]>? Errors);
}
