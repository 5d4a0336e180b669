using System.ComponentModel;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

/// <summary>
/// <c>velbetec org regenerate-slug</c> / <c>velbetec project regenerate-slug</c>.
/// A manual slug-rotation tool, NOT a rename: a slug is never identity, the old slug gets a
/// redirect window (default 60 days; 0 = no window), and external references that lag are
/// covered by the redirect.
///
/// <c>--confirmation</c> is mandatory: the resource's CURRENT slug, repeated. A typo guard,
/// so a scripted slip lands on an error, never on a rename nobody chose.
///
/// The org slug is part of the engine host, so rotating it moves that host. The redirect
/// covers commands and console deep-links, not a connection to the old host.
/// </summary>
public sealed class OrgRegenerateSlugCommand : PlatformCommand<OrgRegenerateSlugCommand.Settings>
{
    public sealed class Settings : SlugRegenerateSettings
    {
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings settings, CancellationToken cancellationToken)
    {
        // Later commands have to talk to the new org slug, so the session is repointed on success.
        if (string.IsNullOrWhiteSpace(Config.OrgSlug))
        {
            throw new CliError(
                "no org in the current session",
                exitCode: ExitCodes.Generic,
                hint: "run `velbetec login` again.",
                code: "session_incomplete");
        }

        var result = await CreateClient().RegenerateOrgSlugAsync(
            Config.OrgSlug, new SlugRegenerateBody(settings.Confirmation, settings.RedirectWindowDays), cancellationToken);

        // The session moves to the new slug only after the call succeeds. A failed call throws
        // before this line, so the session keeps the slug that still resolves.
        Config.OrgSlug = result.NewSlug;
        Config.Save();

        return SlugRegenerateOutput.Emit("Org", result, JsonMode);
    }
}

/// <summary>
/// <c>velbetec project regenerate-slug</c>.
/// </summary>
public sealed class ProjectRegenerateSlugCommand : PlatformCommand<ProjectRegenerateSlugCommand.Settings>
{
    public sealed class Settings : SlugRegenerateSettings
    {
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings settings, CancellationToken cancellationToken)
    {
        // Both slugs are needed to address the project; a session with only an org slug fails
        // here.
        if (string.IsNullOrWhiteSpace(Config.OrgSlug) || string.IsNullOrWhiteSpace(Config.ProjectSlug))
        {
            throw new CliError(
                "no active project in the current session",
                exitCode: ExitCodes.Generic,
                hint: "run `velbetec login` again.",
                code: "session_incomplete");
        }

        var result = await CreateClient().RegenerateProjectSlugAsync(
            Config.OrgSlug, Config.ProjectSlug, new SlugRegenerateBody(settings.Confirmation, settings.RedirectWindowDays), cancellationToken);

        // Rotating THIS project's slug: a stale stored one would 404 every later command.
        Config.ProjectSlug = result.NewSlug;
        Config.Save();

        return SlugRegenerateOutput.Emit("Project", result, JsonMode);
    }
}

/// <summary>
/// Options shared by both regenerate-slug commands. <c>--confirmation</c> is required — the
/// client never defaults it to the current slug, which would neuter the typo guard.
/// </summary>
public abstract class SlugRegenerateSettings : GlobalSettings
{
    [CommandOption("--confirmation <SLUG>")]
    [Description("The resource's CURRENT slug, repeated as a typo guard. Required.")]
    public string? Confirmation { get; init; }

    [CommandOption("--redirect-window-days <DAYS>")]
    [Description("How long the old slug keeps resolving (0–180, default 60). 0 = 404 immediately.")]
    public int? RedirectWindowDays { get; init; }

    public override ValidationResult Validate()
    {
        if (string.IsNullOrWhiteSpace(Confirmation))
            return ValidationResult.Error("--confirmation <current-slug> is required");

        // A null window passes and is sent as null, leaving the default (60 days) to the platform.
        // 0 is valid and means no redirect.
        if (RedirectWindowDays is < 0 or > 180)
            return ValidationResult.Error("--redirect-window-days must be between 0 and 180");

        return ValidationResult.Success();
    }
}

/// <summary>
/// Shared result rendering for the two regenerate-slug commands.
/// </summary>
internal static class SlugRegenerateOutput
{
    public static int Emit(string what, SlugRegenerateResponse r, bool json)
    {
        if (json)
        {
            CliOutput.WriteJson(new
            {
                old_slug = r.OldSlug,
                new_slug = r.NewSlug,
                redirect_until = r.RedirectUntil,
                forced_refresh_required = r.ForcedRefreshRequired,
                affected_surfaces = r.AffectedSurfaces,
            });
            return ExitCodes.Success;
        }

        CliOutput.MarkupLine(
            $"[green]✓[/] {what} slug regenerated: " +
            $"[dim]{Markup.Escape(r.OldSlug)}[/] → [bold]{Markup.Escape(r.NewSlug)}[/]");
        // A null RedirectUntil is read as "no window". The date is shown at day precision only.
        CliOutput.MarkupLine(r.RedirectUntil is { } until
            ? $"  Old slug redirects until [bold]{until:yyyy-MM-dd}[/], then 404s."
            : "  Old slug 404s immediately (no redirect window).");

        // AffectedSurfaces is read without a null check, so the response has to carry an array,
        // even an empty one.
        if (r.AffectedSurfaces.Length > 0)
        {
            CliOutput.MarkupLine(
                "  Update external references — affected: " +
                $"[dim]{Markup.Escape(string.Join(", ", r.AffectedSurfaces))}[/]");
        }
        return ExitCodes.Success;
    }
}
