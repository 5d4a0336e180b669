/*
 * Implements five API-key subcommands: list, create, revoke, undo-revoke and rotate. Each run
 * resolves the target env from an optional --env, makes one call on the client from CreateClient,
 * then prints either JSON through CliOutput.WriteJson when JsonMode is on or Spectre markup
 * otherwise, and returns ExitCodes.Success on every path shown. Revoke, undo-revoke and rotate
 * first call ConfirmOrAbort, passing it the --yes flag, and contact the platform only when it
 * returns true. Create and rotate print the returned secret, which the output says cannot be
 * fetched again.
 */
using System.ComponentModel;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

/// <summary>
/// Lists the keys of one env. The JSON form carries every field in snake_case, including
/// created_at, env and revoked_at, which the table leaves out.
/// </summary>
public sealed class ApiKeysListCommand : PlatformCommand<ApiKeysListCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }
    }

    protected override async Task<int> RunAsync(
        CommandContext context,
        Settings s,
        CancellationToken ct
    )
    {
        var env = ResolveEnv(s.Env);
        var keys = await CreateClient().ListApiKeysAsync(env, ct);
        // JSON mode is checked before the empty case, so an env with no keys writes an empty
        // sequence to stdout instead of the yellow notice.
        if (JsonMode)
        {
            CliOutput.WriteJson(
                keys.Select(k => new
                {
                    id = k.Id,
                    name = k.Name,
                    type = k.Type,
                    env = k.Env,
                    prefix = k.Prefix,
                    status = k.Status,
                    created_at = k.CreatedAt,
                    last_used_at = k.LastUsedAt,
                    revoked_at = k.RevokedAt,
                })
            );
            return ExitCodes.Success;
        }
        if (keys.Length == 0)
        {
            // The env name is escaped because Spectre reads square brackets as markup tags.
            CliOutput.MarkupLine("[yellow]No API keys in " + Markup.Escape(env) + ".[/]");
            return ExitCodes.Success;
        }
        var table = new Table()
            .AddColumn("id")
            .AddColumn("name")
            .AddColumn("type")
            .AddColumn("prefix")
            .AddColumn("status")
            .AddColumn("last_used_at");
        foreach (var k in keys)
        {
            // The status only picks the cell colour. Any status string other than the three listed
            // falls to grey and is still printed as given.
            var color =
                k.Status switch
                {
                    "active" => "green",
                    "revoked" => "red",
                    "pending_revoke" => "yellow",
                    _ => "grey",
                };
            // Every server-provided string is escaped before it enters the markup-parsed row, and
            // only the status cell carries colour tags. LastUsedAt is nullable: a key never used
            // shows an em dash, otherwise the value is formatted with the "u" universal sortable
            // pattern.
            table.AddRow(
                Markup.Escape(k.Id),
                Markup.Escape(k.Name),
                Markup.Escape(k.Type),
                Markup.Escape(k.Prefix),
                $"[{color}]{Markup.Escape(k.Status)}[/]",
                k.LastUsedAt?.ToString("u") ?? "—"
            );
        }
        CliOutput.Render(table);
        return ExitCodes.Success;
    }
}

/// <summary>
/// Creates a key of kind pk or sk under a required name, and prints the secret that comes back with
/// it.
/// </summary>
public sealed class ApiKeysCreateCommand : PlatformCommand<ApiKeysCreateCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        [CommandOption("--name <NAME>")]
        public string Name { get; init; } = string.Empty;

        [CommandOption("--kind <KIND>")]
        [Description("pk (client) | sk (server). Defaults to sk.")]
        public string Kind { get; init; } = "sk";

        /// <summary>
        /// Passed to the client unchanged, and null when the option is omitted.
        /// </summary>
        [CommandOption("--idempotency-key <KEY>")]
        [Description(
            "Safe to retry: re-running with the same key returns the original key instead of creating a second one."
        )]
        public string? IdempotencyKey { get; init; }

        /// <summary>
        /// Spectre validates settings before RunAsync, so RunAsync can rely on a non-blank name and
        /// a kind of exactly pk or sk. The comparison is case-sensitive, so "SK" is refused.
        /// </summary>
        public override ValidationResult Validate()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                return ValidationResult.Error("--name is required");
            }
            if (Kind is not ("pk" or "sk"))
            {
                return ValidationResult.Error("--kind must be pk or sk");
            }
            return ValidationResult.Success();
        }
    }

    protected override async Task<int> RunAsync(
        CommandContext context,
        Settings s,
        CancellationToken ct
    )
    {
        var env = ResolveEnv(s.Env);
        var client = CreateClient();
        // Maps the short kind to the platform's type string: pk becomes client, and sk, the only
        // other value Validate lets through, becomes server.
        var type = s.Kind == "pk" ? "client" : "server";
        // The name goes through as typed, without trimming. Validate only refused blank values.
        var created = await client.CreateApiKeyAsync(env, s.Name, type, s.IdempotencyKey, ct);
        if (JsonMode)
        {
            // Unlike the list output, this JSON includes the secret, so whatever captures stdout
            // receives it.
            CliOutput.WriteJson(
                new
                {
                    id = created.Key.Id,
                    name = created.Key.Name,
                    type = created.Key.Type,
                    env = created.Key.Env,
                    prefix = created.Key.Prefix,
                    secret = created.Secret,
                }
            );
            return ExitCodes.Success;
        }
        CliOutput.MarkupLine(
            $"[green]✓[/] created [bold]{Markup.Escape(created.Key.Name)}[/] ([dim]{Markup.Escape(created.Key.Id)}[/])"
        );
        // The secret is escaped like any server string, so a bracket in it cannot break the markup
        // line.
        CliOutput.MarkupLine("  secret: [bold]" + Markup.Escape(created.Secret) + "[/]");
        CliOutput.MarkupLine(
            "  [yellow]This is shown once and cannot be retrieved again — store it now.[/]"
        );
        return ExitCodes.Success;
    }
}

/// <summary>
/// Revokes a key after confirmation and prints the status the platform returns rather than assuming
/// "revoked". The list command colours a pending_revoke status, and undo-revoke can move a key back
/// to active.
/// </summary>
public sealed class ApiKeysRevokeCommand : PlatformCommand<ApiKeysRevokeCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        /// <summary>
        /// Positional and defaulting to empty, so a missing id reaches Validate as a blank string
        /// and is refused there.
        /// </summary>
        [CommandArgument(0, "<KEY_ID>")]
        public string KeyId { get; init; } = string.Empty;

        [CommandOption("-y|--yes")]
        [Description("Skip the confirmation prompt")]
        public bool Yes { get; init; }

        public override ValidationResult Validate()
        {
            return string.IsNullOrWhiteSpace(KeyId)
                ? ValidationResult.Error("a key id is required")
                : ValidationResult.Success();
        }
    }

    protected override async Task<int> RunAsync(
        CommandContext context,
        Settings s,
        CancellationToken ct
    )
    {
        // Confirmation comes before env resolution and before any request, so declining sends
        // nothing. A decline returns ExitCodes.Success, the same code as a completed revoke.
        if (
            !ConfirmOrAbort(
                $"Revoke key [bold]{Markup.Escape(s.KeyId)}[/]? Anything using it will stop authenticating.",
                "the revoke confirmation",
                "pass --yes to confirm without a prompt.",
                s.Yes
            )
        )
        {
            return ExitCodes.Success;
        }

        var env = ResolveEnv(s.Env);
        var key = await CreateClient().RevokeApiKeyAsync(env, s.KeyId, ct);
        if (JsonMode)
        {
            CliOutput.WriteJson(new { id = key.Id, status = key.Status });
            return ExitCodes.Success;
        }
        CliOutput.MarkupLine(
            $"[green]✓[/] revoking [bold]{Markup.Escape(key.Id)}[/] ({Markup.Escape(key.Status)})"
        );
        return ExitCodes.Success;
    }
}

/// <summary>
/// Cancels a revoke on a key after the same confirmation pattern, and prints the status the
/// platform reports afterwards.
/// </summary>
public sealed class ApiKeysUndoRevokeCommand : PlatformCommand<ApiKeysUndoRevokeCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        [CommandArgument(0, "<KEY_ID>")]
        public string KeyId { get; init; } = string.Empty;

        [CommandOption("-y|--yes")]
        [Description("Skip the confirmation prompt")]
        public bool Yes { get; init; }

        public override ValidationResult Validate()
        {
            return string.IsNullOrWhiteSpace(KeyId)
                ? ValidationResult.Error("a key id is required")
                : ValidationResult.Success();
        }
    }

    protected override async Task<int> RunAsync(
        CommandContext context,
        Settings s,
        CancellationToken ct
    )
    {
        // As with revoke, a declined prompt exits with success before any env lookup or request.
        if (
            !ConfirmOrAbort(
                $"Cancel the revoke of key [bold]{Markup.Escape(s.KeyId)}[/]? It goes back to active.",
                "the undo-revoke confirmation",
                "pass --yes to confirm without a prompt.",
                s.Yes
            )
        )
        {
            return ExitCodes.Success;
        }

        var env = ResolveEnv(s.Env);
        var key = await CreateClient().UndoRevokeApiKeyAsync(env, s.KeyId, ct);
        if (JsonMode)
        {
            CliOutput.WriteJson(new { id = key.Id, status = key.Status });
            return ExitCodes.Success;
        }
        CliOutput.MarkupLine(
            $"[green]✓[/] undid the revoke on [bold]{Markup.Escape(key.Id)}[/] ({Markup.Escape(key.Status)})"
        );
        return ExitCodes.Success;
    }
}

/// <summary>
/// Replaces a key's secret under the same id. The prompt states the old secret stops working
/// immediately, so the printed secret is the one to store.
/// </summary>
public sealed class ApiKeysRotateCommand : PlatformCommand<ApiKeysRotateCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        [CommandArgument(0, "<KEY_ID>")]
        public string KeyId { get; init; } = string.Empty;

        [CommandOption("-y|--yes")]
        [Description("Skip the confirmation prompt")]
        public bool Yes { get; init; }

        public override ValidationResult Validate()
        {
            return string.IsNullOrWhiteSpace(KeyId)
                ? ValidationResult.Error("a key id is required")
                : ValidationResult.Success();
        }
    }

    protected override async Task<int> RunAsync(
        CommandContext context,
        Settings s,
        CancellationToken ct
    )
    {
        if (
            !ConfirmOrAbort(
                $"Rotate key [bold]{Markup.Escape(s.KeyId)}[/]? The old secret stops working immediately.",
                "the rotate confirmation",
                "pass --yes to confirm without a prompt.",
                s.Yes
            )
        )
        {
            return ExitCodes.Success;
        }

        var env = ResolveEnv(s.Env);
        var rotated = await CreateClient().RotateApiKeyAsync(env, s.KeyId, ct);
        if (JsonMode)
        {
            // Rotate's JSON holds only the id and the new secret, not the name, type or env that
            // create reports.
            CliOutput.WriteJson(new { id = rotated.Key.Id, secret = rotated.Secret });
            return ExitCodes.Success;
        }
        CliOutput.MarkupLine("[green]✓[/] rotated [bold]" + Markup.Escape(rotated.Key.Id) + "[/]");
        CliOutput.MarkupLine("  secret: [bold]" + Markup.Escape(rotated.Secret) + "[/]");
        CliOutput.MarkupLine(
            "  [yellow]This is shown once and cannot be retrieved again — store it now.[/]"
        );
        return ExitCodes.Success;
    }
}
