using System.ComponentModel;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

/// <summary>
/// <c>velbetec world-map push SLUG FILE</c> — upload a cut as the world map of the game
/// server SLUG.
///
/// A map is not free-form config – the platform validates it before storing, and a rejected
/// push stores NOTHING: a server keeps what it had while its map is broken. The whole cut
/// must be in ONE push.
/// </summary>
public sealed class WorldMapPushCommand : PlatformCommand<WorldMapPushCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<SLUG>")]
        [Description("The game server the map is for.")]
        public string Slug { get; init; } = string.Empty;

        [CommandArgument(1, "<FILE>")]
        [Description("The cut exported from the editor: a JSON object with 'chunks' (id, neighbours) and optional 'servers' (id, chunks, pop).")]
        public string File { get; init; } = string.Empty;

        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        public override ValidationResult Validate()
        {
            if (string.IsNullOrWhiteSpace(Slug)) return ValidationResult.Error("a game server slug is required");
            if (string.IsNullOrWhiteSpace(File)) return ValidationResult.Error("a map file is required");
            return ValidationResult.Success();
        }
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings settings, CancellationToken cancellationToken)
    {
        // A local check, so a typo in the path fails before any session or network work.
        if (!System.IO.File.Exists(settings.File))
        {
            // Refused as a CliError, so --json gets it on stderr like every other failure.
            throw new CliError($"map file '{settings.File}' does not exist", code: "map_file_not_found");
        }

        // Travels as text, so the platform receives it exactly as the editor meant it.
        var text = await System.IO.File.ReadAllTextAsync(settings.File, cancellationToken);

        // Check the one thing we can, before the round trip: that this is a map at all.
        try
        {
            // This parse only checks the file, and the parsed document is thrown away. Content
            // rules such as chunks, neighbours and servers are checked by the platform, where a
            // rejected push stores nothing.
            using var probe = System.Text.Json.JsonDocument.Parse(text);
            if (probe.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object)
            {
                throw new CliError($"map file '{settings.File}' must hold a JSON object", code: "invalid_map_file");
            }
        }
        catch (System.Text.Json.JsonException ex)
        {
            throw new CliError($"map file '{settings.File}' is not valid JSON", ex.Message, code: "invalid_map_file");
        }

        var env = ResolveEnv(settings.Env);
        var client = CreateClient();

        // The slug is resolved to an id within the chosen env, so the same slug in another env is
        // never touched.
        var target = await client.ResolveFunctionAsync(settings.Slug, env, cancellationToken);
        var result = await client.PutWorldMapAsync(target.Id, env, text, cancellationToken);

        if (JsonMode)
        {
            // In JSON mode the stored map is printed whole, including the revision.
            CliOutput.WriteJson(new { created = result.Created, map = result.Map });
            return ExitCodes.Success;
        }

        // The stored map has to carry an integer "revision", or GetProperty or GetInt32 throws.
        var revision = result.Map.GetProperty("revision").GetInt32();
        // Created false means the platform kept the existing revision because the upload matched
        // it.
        CliOutput.MarkupLine(result.Created
            ? $"[green]✓[/] world map of [bold]{Markup.Escape(settings.Slug)}[/] in {Markup.Escape(env)} is now revision {revision}"
            : $"[green]✓[/] world map of [bold]{Markup.Escape(settings.Slug)}[/] in {Markup.Escape(env)} is unchanged (revision {revision})");
        WorldMapOutput.RenderServers(result.Map);
        return ExitCodes.Success;
    }
}

/// <summary>
/// <c>velbetec world-map show SLUG</c> — the map stored for the game server SLUG: its cut
/// and its assignment, with its revision.
/// </summary>
public sealed class WorldMapShowCommand : PlatformCommand<WorldMapShowCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<SLUG>")]
        public string Slug { get; init; } = string.Empty;

        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        public override ValidationResult Validate() =>
            string.IsNullOrWhiteSpace(Slug)
                ? ValidationResult.Error("a game server slug is required")
                : ValidationResult.Success();
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings settings, CancellationToken cancellationToken)
    {
        var env = ResolveEnv(settings.Env);
        var client = CreateClient();
        var target = await client.ResolveFunctionAsync(settings.Slug, env, cancellationToken);
        var result = await client.GetWorldMapAsync(target.Id, env, cancellationToken);

        // A server with no map is not an error and exits with success. The JSON output then
        // carries only the slug, so scripts can tell "no map" apart by the missing revision.
        if (result is null)
        {
            if (JsonMode) { CliOutput.WriteJson(new { slug = settings.Slug }); return ExitCodes.Success; }
            CliOutput.MarkupLine($"[yellow]No world map uploaded for {Markup.Escape(settings.Slug)} in {Markup.Escape(env)}.[/]");
            return ExitCodes.Success;
        }

        if (JsonMode) { CliOutput.WriteJson(result.Map); return ExitCodes.Success; }

        var revision = result.Map.GetProperty("revision").GetInt32();
        CliOutput.MarkupLine($"world map of [bold]{Markup.Escape(settings.Slug)}[/] in {Markup.Escape(env)}: revision {revision}");
        WorldMapOutput.RenderServers(result.Map);
        return ExitCodes.Success;
    }
}

/// <summary>
/// <c>velbetec world-map delete SLUG</c> — remove the game server's map; its servers'
/// rooms are closed.
/// </summary>
public sealed class WorldMapDeleteCommand : PlatformCommand<WorldMapDeleteCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<SLUG>")]
        public string Slug { get; init; } = string.Empty;

        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        public override ValidationResult Validate() =>
            string.IsNullOrWhiteSpace(Slug)
                ? ValidationResult.Error("a game server slug is required")
                : ValidationResult.Success();
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings settings, CancellationToken cancellationToken)
    {
        var env = ResolveEnv(settings.Env);
        var client = CreateClient();
        var target = await client.ResolveFunctionAsync(settings.Slug, env, cancellationToken);
        // existed is false when there was no map to delete. That case also exits with success, so
        // repeating a delete is harmless.
        var existed = await client.DeleteWorldMapAsync(target.Id, env, cancellationToken);

        if (JsonMode) { CliOutput.WriteJson(new { slug = settings.Slug, existed }); return ExitCodes.Success; }
        CliOutput.MarkupLine(existed
            ? $"[green]✓[/] world map of [bold]{Markup.Escape(settings.Slug)}[/] deleted; its servers' rooms are being closed"
            : $"[yellow]No world map uploaded for {Markup.Escape(settings.Slug)} in {Markup.Escape(env)}.[/]");
        return ExitCodes.Success;
    }
}
