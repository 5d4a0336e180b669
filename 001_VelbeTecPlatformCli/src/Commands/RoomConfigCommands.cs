/*
 * Reads, sets and deletes the room configuration of one function, which is named by slug in a
 * chosen environment. Each command resolves the environment, creates a client and turns the slug
 * into a function id before the room-config call. Each then prints either JSON or Spectre markup
 * and a table. Delete asks for confirmation before any of this and exits with Success when
 * declined.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

// ----- room-config get -------------------------------------------------------------------------------------

public sealed class RoomConfigGetCommand : PlatformCommand<RoomConfigGetCommand.Settings>
{
    protected override async Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
    {
        var env = ResolveEnv(s.Env);
        var client = CreateClient();

        // Validate rejects a blank slug, so the slug is non-empty here.
        var function = await client.ResolveFunctionAsync(s.Slug!, env, ct);
        var config = await client.GetRoomConfigAsync(function.Id, env, ct);

        // A null config means none is set. This is reported as success, and the JSON holds only
        // the slug, so consumers can tell this case by the missing fields.
        if (config is null)
        {
            if (JsonMode)
            {
                CliOutput.WriteJson(new { slug = s.Slug });
                return ExitCodes.Success;
            }

            CliOutput.MarkupLine($"[yellow]No room configuration set for {Markup.Escape(s.Slug!)}.[/]");
            return ExitCodes.Success;
        }

        if (JsonMode)
        {
            CliOutput.WriteJson(new
            {
                capacity = config.Capacity,
                reservationTtlSeconds = config.ReservationTtlSeconds,
                roomLifetimeSeconds = config.RoomLifetimeSeconds,
                roomIdleTimeoutSeconds = config.RoomIdleTimeoutSeconds,
                maxRooms = config.MaxRooms,
                version = config.Version,
                updatedAt = config.UpdatedAt,
                updatedBy = config.UpdatedBy,
            });
            return ExitCodes.Success;
        }

        var table = new Table()
            .AddColumn("field")
            .AddColumn("value");

        table.AddRow("capacity", config.Capacity.ToString());
        table.AddRow("reservation_ttl_seconds", config.ReservationTtlSeconds.ToString());
        table.AddRow("room_lifetime_seconds", config.RoomLifetimeSeconds.ToString());
        // The idle timeout is nullable, and an unset value is shown as "—" rather than an empty
        // cell.
        table.AddRow("room_idle_timeout_seconds", config.RoomIdleTimeoutSeconds?.ToString() ?? "—");
        table.AddRow("max_rooms", config.MaxRooms.ToString());
        table.AddRow("version", config.Version.ToString());
        // The "u" format gives a sortable universal date-time string.
        table.AddRow("updated_at", config.UpdatedAt.ToString("u"));
        table.AddRow("updated_by", config.UpdatedBy ?? "—");

        CliOutput.Render(table);
        return ExitCodes.Success;
    }

    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<SLUG>")]
        public string Slug { get; init; } = string.Empty;

        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        public override ValidationResult Validate() =>
            string.IsNullOrWhiteSpace(Slug) ? ValidationResult.Error("a function slug is required") : ValidationResult.Success();
    }
}

// ----- room-config set -------------------------------------------------------------------------------------

public sealed class RoomConfigSetCommand : PlatformCommand<RoomConfigSetCommand.Settings>
{
    protected override async Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
    {
        var env = ResolveEnv(s.Env);
        var client = CreateClient();

        var function = await client.ResolveFunctionAsync(s.Slug!, env, ct);

        // Validate rejects a missing capacity, reservation TTL, lifetime or max-rooms, so these
        // `.Value` reads have values. IdleTimeout is passed as-is, and leaving it out sends null.
        var body = new CliRoomConfigurationPutBody(
            Capacity: s.Capacity!.Value,
            ReservationTtlSeconds: s.ReservationTtl!.Value,
            RoomLifetimeSeconds: s.Lifetime!.Value,
            RoomIdleTimeoutSeconds: s.IdleTimeout,
            MaxRooms: s.MaxRooms!.Value);

        // The output below reports the values returned by the server, not the ones requested.
        var saved = await client.SetRoomConfigAsync(function.Id, env, body, ct);

        if (JsonMode)
        {
            CliOutput.WriteJson(new
            {
                capacity = saved.Capacity,
                reservationTtlSeconds = saved.ReservationTtlSeconds,
                roomLifetimeSeconds = saved.RoomLifetimeSeconds,
                roomIdleTimeoutSeconds = saved.RoomIdleTimeoutSeconds,
                maxRooms = saved.MaxRooms,
                version = saved.Version,
            });
            return ExitCodes.Success;
        }

        CliOutput.MarkupLine(
            $"[green]✓[/] room configuration set for [bold]{Markup.Escape(s.Slug!)}[/] " +
            $"(version {saved.Version}, capacity={saved.Capacity}, max_rooms={saved.MaxRooms})");
        return ExitCodes.Success;
    }

    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<SLUG>")]
        public string Slug { get; init; } = string.Empty;

        [CommandOption("--capacity <N>")]
        [Description("Max players per room. 1-1000.")]
        public int? Capacity { get; init; }

        [CommandOption("--reservation-ttl <SECONDS>")]
        [Description("How long a matchmaking reservation holds a slot before it expires. 1-60.")]
        public int? ReservationTtl { get; init; }

        /// <summary>
        /// The pairing of a zero lifetime with `--idle-timeout` is not checked in Validate.
        /// </summary>
        [CommandOption("--lifetime <SECONDS>")]
        [Description("Max room lifetime. 0 means unbounded (requires --idle-timeout). >= 0.")]
        public int? Lifetime { get; init; }

        [CommandOption("--idle-timeout <SECONDS>")]
        [Description("Close a room after this many seconds with zero non-bot players. Omit to unset (null). >= 1 when set.")]
        public int? IdleTimeout { get; init; }

        [CommandOption("--max-rooms <N>")]
        [Description("Cap on concurrently live rooms for this function. 1-10000.")]
        public int? MaxRooms { get; init; }

        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        /// <summary>
        /// Validate checks only that the slug and the four required options are present. The ranges
        /// given in the option descriptions are not checked here.
        /// </summary>
        public override ValidationResult Validate()
        {
            if (string.IsNullOrWhiteSpace(Slug))
            {
                return ValidationResult.Error("a function slug is required");
            }

            if (Capacity is null)
            {
                return ValidationResult.Error("--capacity <N> is required");
            }

            if (ReservationTtl is null)
            {
                return ValidationResult.Error("--reservation-ttl <SECONDS> is required");
            }

            if (Lifetime is null)
            {
                return ValidationResult.Error("--lifetime <SECONDS> is required");
            }

            if (MaxRooms is null)
            {
                return ValidationResult.Error("--max-rooms <N> is required");
            }

            return ValidationResult.Success();
        }
    }
}

// ----- room-config delete ----------------------------------------------------------------------------------

public sealed class RoomConfigDeleteCommand : PlatformCommand<RoomConfigDeleteCommand.Settings>
{
    protected override async Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
    {
        // The confirmation comes first, so declining exits with Success before the environment is
        // resolved or the API is contacted. The prompt text carries markup, so the slug is
        // escaped.
        if (!ConfirmOrAbort(
                $"Delete the room configuration for [bold]{Markup.Escape(s.Slug!)}[/]? " +
                $"Refused while any room is registered.",
                what: "the delete confirmation",
                instead: "pass --yes to confirm without a prompt.",
                yes: s.Yes))
        {
            return ExitCodes.Success;
        }

        var env = ResolveEnv(s.Env);
        var client = CreateClient();

        var function = await client.ResolveFunctionAsync(s.Slug!, env, ct);
        // Any error from the delete call is not caught here, so the success message prints only
        // after the call completes.
        await client.DeleteRoomConfigAsync(function.Id, env, ct);

        if (JsonMode)
        {
            CliOutput.WriteJson(new { slug = s.Slug, deleted = true });
            return ExitCodes.Success;
        }

        CliOutput.MarkupLine($"[green]✓[/] room configuration deleted for [bold]{Markup.Escape(s.Slug!)}[/]");
        return ExitCodes.Success;
    }

    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "<SLUG>")]
        public string Slug { get; init; } = string.Empty;

        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        [CommandOption("-y|--yes")]
        [Description("Skip the confirmation prompt")]
        public bool Yes { get; init; }

        public override ValidationResult Validate() =>
            string.IsNullOrWhiteSpace(Slug) ? ValidationResult.Error("a function slug is required") : ValidationResult.Success();
    }
}
