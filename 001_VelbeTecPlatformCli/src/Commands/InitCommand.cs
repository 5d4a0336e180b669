/*
 * Scaffolds new projects on the local disk: either one function project, or a solution with its
 * Shared.Contracts and Shared.Entities projects and an optional first function inside it.
 * Settings.Validate enforces the rules between the arguments, and RunAsync then picks InitSolution
 * or InitFunction. Both paths create function projects through ScaffoldFunction, which links an
 * enclosing solution's shared projects and a located SDK project. Both paths then either print the
 * created files and a "Next:" list of shell commands, or emit one JSON object. The suggested
 * commands start with "velbetec login" only when Config holds no access token.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using VelbeTec.Platform.Cli.Output;
using VelbeTec.Platform.Cli.Publish;
using VelbeTec.Platform.Cli.Scaffolding;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

public sealed class InitCommand : PlatformCommand<InitCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        [CommandArgument(0, "[name]")]
        [Description("Function name / slug (URL-safe, e.g. tank-room). Omit when using --solution.")]
        public string? Name { get; init; }

        [CommandOption("--solution <NAME>")]
        [Description("Scaffold a solution named NAME instead of a single function: solution file plus NAME.Shared.Contracts and NAME.Shared.Entities.")]
        public string? Solution { get; init; }

        [CommandOption("--function <SLUG>")]
        [Description("With --solution: also scaffold a first function with this slug inside the new solution.")]
        public string? Function { get; init; }

        [CommandOption("--kind <KIND>")]
        [Description("game_server | cloud_function (default: game_server)")]
        public string Kind { get; init; } = "game_server";

        [CommandOption("--language <LANG>")]
        public string Language { get; init; } = "csharp";

        [CommandOption("--dir <DIR>")]
        [Description("Target directory (default: ./{name} or ./{solution})")]
        public string? Dir { get; init; }

        /// <summary>
        /// A whitespace-only --solution counts as absent, so the command falls back to function
        /// mode and a name becomes required.
        /// </summary>
        public bool SolutionMode => !string.IsNullOrWhiteSpace(Solution);

        /// <summary>
        /// The checks run in order and the first failure is reported. The solution pattern needs a
        /// leading letter and 2 to 64 characters in total, so "Acme_Game" passes but "A" alone
        /// fails.
        /// </summary>
        public override ValidationResult Validate()
        {
            if (SolutionMode && !string.IsNullOrWhiteSpace(Name))
                return ValidationResult.Error(
                    "pass either a function name or --solution <Name>, not both: use --solution <Name> --function <slug> to scaffold both at once");
            if (!SolutionMode && string.IsNullOrWhiteSpace(Name))
                return ValidationResult.Error(
                    "give a function name (velbetec init my-room) or a solution name (velbetec init --solution Acme)");
            if (!SolutionMode && !string.IsNullOrWhiteSpace(Function))
                return ValidationResult.Error("--function is only valid together with --solution");
            if (SolutionMode && !Regex.IsMatch(Solution!, SolutionNamePattern))
                return ValidationResult.Error(
                    "--solution must match " + SolutionNamePattern + " (a .NET-style name, e.g. Acme or Acme_Game)");

            // In solution mode without --function the slug is null and the shape check is skipped,
            // because no function will be scaffolded.
            var slug = SolutionMode ? Function : Name;
            if (slug is not null)
            {
                var slugProblem = SlugShape.Check(slug);
                if (slugProblem is not null) return ValidationResult.Error("name/slug " + slugProblem);
            }
            // The kind and language checks are exact and case-sensitive, so "Game_Server" is
            // rejected.
            if (Kind is not ("game_server" or "cloud_function"))
                return ValidationResult.Error("--kind must be game_server or cloud_function");
            if (Language != "csharp") return ValidationResult.Error("only --language csharp is supported for now");
            return ValidationResult.Success();
        }
    }

    /// <summary>Accepted <c>--solution</c> names: a .NET-style identifier.</summary>
    public const string SolutionNamePattern = "^[A-Za-z][A-Za-z0-9_]{1,63}$";

    /// <summary>
    /// Runs the external solution commands, both when creating a solution and when adding a project
    /// to one.
    /// </summary>
    private readonly IProcessRunner _runner;

    /// <summary>
    /// Because login is not required, the base class only reads the token here to decide whether
    /// "velbetec login" leads the next steps.
    /// </summary>
    protected override bool RequiresLogin => false; // scaffolding is a pure local operation

    public InitCommand() : this(ProcessRunner.Default) { }

    /// <summary>
    /// Lets a caller inject the process runner in place of the default one.
    /// </summary>
    internal InitCommand(IProcessRunner runner) => _runner = runner;

    /// <summary>
    /// All scaffolding work is synchronous; the result is wrapped in a completed task.
    /// </summary>
    protected override Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
        => Task.FromResult(s.SolutionMode ? InitSolution(s) : InitFunction(s));

    private int InitSolution(Settings s)
    {
        var name = s.Solution!;
        // A relative --dir is resolved against the current directory; without --dir the solution
        // goes to ./{name}.
        var dir = Path.GetFullPath(s.Dir ?? Path.Combine(Environment.CurrentDirectory, name));
        var result = new SolutionScaffolder(_runner).Scaffold(name, dir);

        CliOutput.MarkupLine($"[green]+[/] solution [bold]{Markup.Escape(name)}[/] in [dim]{Markup.Escape(Display(result.Directory))}[/]");
        foreach (var file in result.Files) CliOutput.MarkupLine("    [dim]+[/] " + Markup.Escape(Display(file)));

        // Stays null without --function, which yields a null first_function in JSON and the "init"
        // hint in the next steps.
        FunctionResult? firstFn = null;
        if (!string.IsNullOrWhiteSpace(s.Function))
        {
            CliOutput.BlankLine();
            // The function folder sits directly inside the solution directory, so
            // ScaffoldFunction's parent lookup finds the solution just created and links its
            // Shared projects.
            firstFn = ScaffoldFunction(s.Function!, s.Kind, s.Language, Path.Combine(result.Directory, s.Function!));
            ReportFunction(firstFn);
        }

        // Computed before the JSON branch so both output modes carry the same step list.
        var steps = SolutionNextSteps(result.Directory, firstFn, LoggedIn);

        if (JsonMode)
        {
            CliOutput.WriteJson(new
            {
                kind = "solution",
                name,
                directory = result.Directory,
                solution_file = result.SolutionFile,
                projects = result.Projects,
                first_function = firstFn?.Slug,
                next_steps = steps,
            });
            return ExitCodes.Success;
        }

        WriteNextSteps(steps);
        return ExitCodes.Success;
    }

    private int InitFunction(Settings s)
    {
        var name = s.Name!;
        var dir = Path.GetFullPath(s.Dir ?? Path.Combine(Environment.CurrentDirectory, name));
        var result = ScaffoldFunction(name, s.Kind, s.Language, dir);
        ReportFunction(result);

        var steps = FunctionNextSteps(result, LoggedIn);

        if (JsonMode)
        {
            CliOutput.WriteJson(new
            {
                kind = "function",
                name = result.ProjectName,
                slug = result.Slug,
                function_kind = result.Kind,
                directory = result.Directory,
                solution_file = result.SolutionFile,
                files = result.Files,
                next_steps = steps,
            });
            return ExitCodes.Success;
        }

        WriteNextSteps(steps);
        return ExitCodes.Success;
    }

    /// <summary>
    /// Scaffolds one function project into <paramref name="dir"/>; inside an enclosing solution,
    /// links the solution's Shared.* projects when they exist and adds the new project to it.
    /// </summary>
    private FunctionResult ScaffoldFunction(string slug, string kind, string language, string dir)
    {
        // Runs before any lookup or write, so an occupied target leaves the disk untouched.
        ScaffoldGuards.RefuseNonEmptyDirectory(dir);

        // Enclosing solution one level up (solutions/Acme/{slug} -> solutions/Acme).
        var solution = SolutionLocator.Find(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(dir)) ?? dir);

        var sharedProjects = new List<string>();
        // The SDK project, when found, is referenced by the new project but is kept out of
        // linkedShared, so the report lists it separately.
        var sdkProject = PlatformSdkLocator.Find(dir);
        if (sdkProject is not null) sharedProjects.Add(sdkProject);
        var toInherit = new[] { "Shared.Contracts", "Shared.Entities" };
        var linkedShared = new List<string>();
        if (solution is not null)
        {
            foreach (var name in toInherit)
            {
                var path = solution.SharedProjectPath(name);
                // A solution missing one of the Shared projects still gets the other linked;
                // absent files are skipped silently.
                if (!File.Exists(path)) continue;
                linkedShared.Add(path);
                sharedProjects.Add(path);
            }
        }

        // The slug becomes the project name, for example "tank-room" -> "TankRoom". The same name
        // is used to build the .csproj path that is later added to the solution.
        var projectName = ToPascalCase(slug);
        var files = new ProjectScaffolder().Scaffold(
            new ScaffoldRequest(projectName, slug, kind, language, dir, projectName, projectName, sharedProjects));

        if (solution is not null)
            new SolutionScaffolder(_runner).AddProject(solution.SolutionPath, Path.Combine(dir, projectName + ".csproj"));

        return new FunctionResult(slug, projectName, kind, dir, solution?.SolutionPath, linkedShared, sdkProject, files);
    }

    private void ReportFunction(FunctionResult result)
    {
        // Labels the project "standalone", or "in solution Acme" for a solution file Acme.sln.
        var scope = result.SolutionFile is null
            ? "standalone"
            : "in solution " + Path.GetFileNameWithoutExtension(result.SolutionFile);
        CliOutput.MarkupLine($"[green]+[/] {Markup.Escape(result.Kind)} [bold]{Markup.Escape(result.Slug)}[/] " +
                             $"({Markup.Escape(scope)}) in [dim]{Markup.Escape(Display(result.Directory))}[/]");
        foreach (var file in result.Files) CliOutput.MarkupLine("    [dim]+[/] " + Markup.Escape(Display(file)));
        foreach (var shared in result.SharedProjects)
            CliOutput.MarkupLine("    [dim]->[/] ProjectReference " + Markup.Escape(Path.GetFileNameWithoutExtension(shared)));
        // Without a located SDK project, warns that restoring the SDK package locally needs the
        // package source configured.
        if (result.SdkProject is null)
            CliOutput.MarkupLine("    [yellow]![/] SDK referenced as the VelbeTec.Sdk NuGet package -- enable the velbetec package source in nuget.config to restore it locally. The platform supplies the SDK on deploy.");
    }

    /// <summary>
    /// For slug tank-room of kind game_server this yields login (only if not logged in), cd, a
    /// dry-run deploy and a real deploy: four steps, or three when a token is present.
    /// </summary>
    internal static IReadOnlyList<string> FunctionNextSteps(FunctionResult result, bool loggedIn)
    {
        var steps = new List<string>();
        if (!loggedIn) steps.Add("velbetec login");
        steps.Add("cd " + Display(result.Directory));
        steps.Add($"velbetec fn deploy --slug {result.Slug} --kind {result.Kind} --src . --dry-run");
        steps.Add($"velbetec fn deploy --slug {result.Slug} --kind {result.Kind} --src .");
        return steps;
    }

    /// <summary>
    /// With a first function the last step is a dry-run deploy of ./{slug} from the solution root;
    /// otherwise it suggests scaffolding a function.
    /// </summary>
    internal static IReadOnlyList<string> SolutionNextSteps(string dir, FunctionResult? firstFunction, bool loggedIn)
    {
        var steps = new List<string>();
        if (!loggedIn) steps.Add("velbetec login");
        steps.Add("cd " + Display(dir));
        steps.Add(firstFunction is null
            ? "velbetec init <function-slug> --kind game_server"
            : $"velbetec fn deploy --slug {firstFunction.Slug} --kind {firstFunction.Kind} --src ./{firstFunction.Slug} --dry-run");
        return steps;
    }

    private void WriteNextSteps(IReadOnlyList<string> steps)
    {
        CliOutput.BlankLine();
        CliOutput.MarkupLine("[dim]Next:[/]");
        foreach (var step in steps) CliOutput.MarkupLine("  [grey50]" + Markup.Escape(step) + "[/]");
    }

    /// <summary>
    /// Only checks that a token is present; its validity is not verified.
    /// </summary>
    private bool LoggedIn => !string.IsNullOrWhiteSpace(Config.AccessToken);

    /// <summary>
    /// Shows paths under the current directory as relative and all others as absolute. From /work,
    /// "/work/acme" prints "acme", while "/tmp/x" (relative "../../tmp/x") prints in full.
    /// </summary>
    private static string Display(string path)
    {
        var relative = Path.GetRelativePath(Environment.CurrentDirectory, path);
        return relative.StartsWith("..", StringComparison.Ordinal) ? path : relative;
    }

    /// <summary>
    /// Splits on '-' and drops empty pieces, so "tank--room" still gives "TankRoom" and p[0] always
    /// exists. Only each piece's first character is uppercased, so "my_room" becomes "My_room".
    /// </summary>
    internal static string ToPascalCase(string slug) =>
        string.Concat(slug.Split('-', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => char.ToUpperInvariant(p[0]) + p[1..]));

    /// <summary>
    /// SolutionFile is null for a standalone function. SharedProjects holds only the linked
    /// solution Shared.* projects, never the SDK project.
    /// </summary>
    internal sealed record FunctionResult(string Slug, string ProjectName, string Kind, string Directory,
        string? SolutionFile, IReadOnlyList<string> SharedProjects, string? SdkProject, IReadOnlyList<string> Files);
}
