using System.ComponentModel;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Codegen;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

/// <summary>
/// <c>velbetec schema wire --lang csharp|cpp --out PATH</c> — generate typed message
/// code from the environment's entity schema, so clients get compile-time message
/// contracts instead of a hand-maintained struct of magic bytes.
///
/// There is deliberately no hand-maintained entity list here: the model comes from the
/// platform's own schema overview, so a new Entity automatically appears in the next
/// generated file.
///
/// Fields without a wire id yet are listed in a warning; they travel by name.
/// </summary>
public sealed class SchemaWireCommand : PlatformCommand<SchemaWireCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandOption("--lang <LANG>")]
        [Description("Language to generate: csharp | cpp.")]
        public string Lang { get; init; } = "csharp";

        [CommandOption("--out <PATH>")]
        [Description("File to write. Without it the code is printed to stdout.")]
        public string? Out { get; init; }

        [CommandOption("--namespace <NAMESPACE>")]
        [Description("Namespace of the generated code. Dots separate C++ namespaces. Default: VelbeTec.Generated.")]
        public string Namespace { get; init; } = "VelbeTec.Generated";

        [CommandOption("--env <ENV>")]
        [Description("Environment whose schema to generate from. Defaults to the logged-in session's env.")]
        public string? Env { get; init; }

        public override ValidationResult Validate()
        {
            // Only names in WireCodeGenerator.Languages pass, so a new language needs an entry
            // there before --lang accepts it.
            if (!WireCodeGenerator.Languages.Contains(Lang))
                return ValidationResult.Error("--lang must be " + string.Join(" or ", WireCodeGenerator.Languages));
            // Each dot-separated segment must be non-blank, so "a..b", ".a" or "a." fail here and
            // never reach the generator as an empty namespace segment.
            if (string.IsNullOrWhiteSpace(Namespace) ||
                Namespace.Split('.').Any(string.IsNullOrWhiteSpace))
                return ValidationResult.Error("--namespace must be a dotted name");
            return ValidationResult.Success();
        }
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings settings, CancellationToken ct)
    {
        var env = ResolveEnv(settings.Env);
        var client = CreateClient(env);

        // The overview document is disposed when RunAsync returns, so the model has to be fully
        // built from it before then.
        using var overview = await client.GetSchemaOverviewAsync(env, ct);
        // Entities and parts come from the schema overview itself, so the generated file tracks
        // the environment's schema, not a list kept in the CLI.
        var model = WireSchemaModel.FromSchemaOverview(overview.RootElement);

        var file = WireCodeGenerator.Generate(model, settings.Lang, settings.Namespace);

        if (settings.Out is null)
        {
            // No --out: emit the code itself for piping. Nothing else on stdout, so a
            // redirect of this single command yields a compilable file.
            Console.Out.Write(file);
            return ExitCodes.Success;
        }

        // An existing file at --out is overwritten without a prompt.
        await File.WriteAllTextAsync(settings.Out, file, ct);

        // The JSON summary goes out only when a file was written; with stdout as the code sink,
        // any extra output would corrupt the piped file.
        if (JsonMode)
        {
            CliOutput.WriteJson(new
            {
                file = settings.Out,
                lang = settings.Lang,
                env,
                entities = model.Entities.Count,
                parts = model.Parts.Count,
                skipped = model.Skipped,
            });
            return ExitCodes.Success;
        }

        CliOutput.MarkupLine(
            $"[green]✓[/] wrote [bold]{Markup.Escape(settings.Out)}[/] ({Markup.Escape(settings.Lang)}): " +
            $"{model.Entities.Count} entities, {model.Parts.Count} parts from [dim]{Markup.Escape(env)}[/].");

        // Only the first 10 skipped fields are named, though the count covers them all.
        if (model.Skipped.Count > 0)
        {
            CliOutput.MarkupLine(
                $"[yellow]![/] {model.Skipped.Count} field(s) have no wire id yet and travel by name: " +
                $"{Markup.Escape(string.Join(", ", model.Skipped.Take(10)))}");
        }

        return ExitCodes.Success;
    }
}
