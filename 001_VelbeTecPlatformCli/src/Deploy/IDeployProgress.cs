using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;

namespace VelbeTec.Platform.Cli.Deploy;

/// <summary>
/// Everything <see cref="DeployExecutor"/> has to say while a deployment is in flight — the bundling spinner and the
/// per-phase progress lines — behind one seam so it can be swapped for nothing.
/// </summary>
public interface IDeployProgress
{
    /// <summary>
    /// A dots spinner on a terminal; when the output is not a terminal (piped, CI) the message would clutter the
    /// captured log, so it degrades to running <paramref name="work"/> silently.
    /// </summary>
    Task<T> StepAsync<T>(string label, Func<Task<T>> work);

    /// <summary>Bundling has finished: the tarball's size, file count and vendored-dependency count.</summary>
    void Bundled(long bytes, int files, int vendored, string language);

    /// <summary>The control plane accepted the multipart upload and assigned a deployment id.</summary>
    void Accepted(DeploymentInfo info);

    /// <summary>One poll's observed phase. See <see cref="DeployPoller.PollAsync"/> for when this fires.
    /// elapsed is the time reported alongside this phase message.</summary>
    void Phase(string phase, string message, TimeSpan elapsed);
}

/// <summary>
/// Discards everything; for runs whose output nobody reads.
/// </summary>
public sealed class SilentDeployProgress : IDeployProgress
{
    public static readonly SilentDeployProgress Instance = new();

    /// <summary>
    /// Returns work()'s own task, so exceptions from bundling reach the caller exactly as they
    /// would through the console progress.
    /// </summary>
    public Task<T> StepAsync<T>(string label, Func<Task<T>> work) => work();
    public void Bundled(long bytes, int files, int vendored, string language)
    {
    }

    public void Accepted(DeploymentInfo info)
    {
    }
    public void Phase(string phase, string message, TimeSpan elapsed)
    {
    }
}

/// <summary>
/// Renders to <see cref="AnsiConsole"/>. <paramref name="spinner"/> is decided by the caller; <paramref name="prefix"/>,
/// when set, is written dim ahead of every line.
/// </summary>
public sealed class ConsoleDeployProgress : IDeployProgress
{
    private readonly bool _spinner;
    private readonly string? _prefix;

    public ConsoleDeployProgress(bool spinner, string? prefix = null)
    {
        _spinner = spinner;
        _prefix = prefix;
    }

    public Task<T> StepAsync<T>(string label, Func<Task<T>> work)
    {
        if (!_spinner)
        {
            return work();
        }

        // The spinner shows only while work runs; a failing work still ends the status display
        // before the exception goes up.
        return AnsiConsole.Status().Spinner(Spinner.Known.Dots).StartAsync(label, async _ => await work());
    }

    public void Bundled(long bytes, int files, int vendored, string language)
    {
        Write($"[green]✓[/] bundled {files} file(s), {DeployBundler.FormatBytes(bytes)}");
        if (vendored > 0)
        {
            Write(language == "csharp"
                ? $"[green]✓[/] vendored {vendored} shared project(s) into the bundle"
                : $"[green]✓[/] vendored {vendored} local [dim]file:[/] dependency(ies) into the bundle");
        }
    }

    public void Accepted(DeploymentInfo info)
    {
        // Id and phase come from the server and are escaped so a '[' in them cannot break Spectre
        // markup.
        Write($"[green]✓[/] platform accepted deployment [bold]{Markup.Escape(info.Id)}[/] (phase: {Markup.Escape(info.Phase)})");
    }

    public void Phase(string phase, string message, TimeSpan elapsed)
    {
        // Known phases are padded to one width so the messages after them line up; an unknown
        // phase is shown escaped and unpadded.
        var label = phase switch
        {
            "queued" => "[grey]queued[/]    ",
            "uploading" => "[blue]uploading[/] ",
            "building" => "[blue]building[/]  ",
            "deploying" => "[blue]deploying[/] ",
            "deployed" => "[green]deployed[/]  ",
            "failed" => "[red]failed[/]    ",
            _ => "[grey]" + Markup.Escape(phase) + "[/]",
        };
        var description = string.IsNullOrEmpty(message) ? "" : "[dim] -- " + Markup.Escape(message!) + "[/]";
        // The doubled brackets print literal square brackets around the time; the time is
        // right-aligned to five characters, for example "[ 12.3s]".
        Write($"  [dim][[{elapsed.TotalSeconds,5:F1}s]][/]  {label}{description}");
    }

    private void Write(string markup)
    {
        // The prefix is escaped as markup, so brackets in it print literally.
        CliOutput.MarkupLine(_prefix is null ? markup : "[dim]" + Markup.Escape(_prefix) + "[/] " + markup);
    }
}
