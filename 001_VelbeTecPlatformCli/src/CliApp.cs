/*
 * Sets up and runs the command-line app. RunAsync first reads the raw arguments to choose JSON or
 * markup output. It then passes the console to CliConsole.Guard and builds and runs the
 * Spectre.Console.Cli command tree. Build registers every top-level command and branch, turns on
 * strict parsing, and sends any exception that escapes a command through CliStartup.Translate,
 * which yields the printed error and the process exit code. ConfigureFunctionsBranch fills both
 * "functions" and "fn", so the two expose identical subcommands and differ only in their branch
 * description.
 */
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Commands;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli;

public static class CliApp
{
    /// <summary>
    /// Returns the exit code of whichever command ran, or the translated error's code. The steps
    /// run in a fixed order: output mode, console guard, then build and run.
    /// </summary>
    public static Task<int> RunAsync(string[] args)
    {
        // Must precede the first Spectre.Console call.
        CliOutput.UseJson(CliStartup.WantsJson(args));

        // The same static AnsiConsole.Console is handed to ConfigureConsole inside Build, so the
        // guarded console is the one that commands write through.
        CliConsole.Guard(AnsiConsole.Console);
        // A fresh CommandApp is built on every call. The full argument list is parsed here,
        // including the JSON switch that WantsJson already inspected, so that switch must also be
        // a known option or strict parsing rejects it.
        return Build().RunAsync(args);
    }

    /// <summary>
    /// Returns the app configured but not run. Running it directly skips the output-mode and
    /// console setup that RunAsync performs first.
    /// </summary>
    public static CommandApp Build()
    {
        var app = new CommandApp();

        app.Configure(config =>
        {
            // Binds all command output to the console that RunAsync guarded instead of letting
            // Spectre pick its own.
            config.ConfigureConsole(AnsiConsole.Console);
            // Appears in help and usage text. The WithExample calls below list only the tokens
            // after this name.
            config.SetApplicationName("velbetec");
            // Answers the built-in version request with the display string, while status reports
            // the separate Current and Commit values.
            config.SetApplicationVersion(CliVersion.Display);
            // With strict parsing, an unknown option or a surplus argument is a parse error rather
            // than being silently ignored.
            config.Settings.StrictParsing = true;

            // Catches exceptions escaping any command, for example the CliError that deploys get
            // throws for an unknown id. The error is written through CliOutput in the active mode,
            // and its ExitCode becomes the process result. The handler ignores its second
            // parameter.
            config.SetExceptionHandler((ex, _) =>
            {
                var err = CliStartup.Translate(ex);
                CliOutput.WriteError(err);
                return err.ExitCode;
            });

            // Each WithExample argument is one token exactly as the user types it, so "--kind" and
            // "game_server" are separate entries.
            config.AddCommand<InitCommand>("init")
                .WithDescription(
                    "Scaffold code: `init <slug>` creates one function project, " +
                    "`init --solution <Name>` creates a solution with the two shared projects. " +
                    "No key is ever written into the scaffold.")
                .WithExample("init", "my-room", "--kind", "game_server")
                .WithExample("init", "--solution", "Acme", "--function", "my-room");
            // The three examples show the dry-run, single-function and parallel forms. The --only
            // and --parallel values are separate tokens after their flags.
            config.AddCommand<PublishCommand>("publish")
                .WithDescription(
                    "Deploy every function in the solution: discovers the platform.json manifests, " +
                    "diffs them against what the project already has, shows the plan, then runs the " +
                    "same pipeline `fn deploy` runs — per function.")
                .WithExample("publish", "--dry-run")
                .WithExample("publish", "--only", "arena", "--yes")
                .WithExample("publish", "--parallel", "4", "--yes");
            // Login, logout and status work on the locally stored session that the other commands
            // read through Config.
            config.AddCommand<LoginCommand>("login").WithDescription("Save your platform token and resolve project / org identity.");
            config.AddCommand<LogoutCommand>("logout").WithDescription("Clear the local token and cached identity.");
            config.AddCommand<StatusCommand>("status").WithDescription("Show login state — project, org, platform URL.");
            // The two regenerate-slug commands are flat names containing a colon, not branches, so
            // "org" and "project" are not groups on their own.
            config.AddCommand<OrgRegenerateSlugCommand>("org:regenerate-slug")
                .WithDescription("Regenerate the org's public slug (owner only; 1/30d, 5 lifetime).");
            config.AddCommand<ProjectRegenerateSlugCommand>("project:regenerate-slug")
                .WithDescription(
                    "Regenerate the active project's public slug (owner only; 1/30d, 5 lifetime).");

            // Any command added in ConfigureFunctionsBranch appears under both this branch and
            // "fn" below.
            config.AddBranch("functions", c => ConfigureFunctionsBranch(c, "Manage platform functions."));

            // Registers the commands under "keys", for example "keys rotate". The branch adds no
            // options of its own.
            config.AddBranch("keys", c =>
            {
                c.SetDescription("Manage API keys.");
                c.AddCommand<ApiKeysListCommand>("list").WithDescription("List API keys.");
                c.AddCommand<ApiKeysCreateCommand>("create").WithDescription("Create an API key. Prints the secret once.");
                c.AddCommand<ApiKeysRevokeCommand>("revoke").WithDescription("Revoke an API key.");
                c.AddCommand<ApiKeysRotateCommand>("rotate").WithDescription("Rotate an API key's secret. Prints the new secret once.");
                c.AddCommand<ApiKeysUndoRevokeCommand>("undo-revoke").WithDescription("Cancel a pending revoke and restore the key to active.");
            });

            // Per-env function secrets. The `set` surface takes the value via
            // stdin only so it never lands in shell history.
            config.AddBranch("secrets", c =>
            {
                // Only the text shown in help is set here; how the value is actually read lives in
                // the set command itself.
                c.SetDescription("Manage per-env function secrets. The value is entered via stdin only — never as a flag or argument — so it doesn't leak into shell history.");
                c.AddCommand<SecretsSetCommand>("set").WithDescription("Create or rotate a secret in an env. Reads the value from stdin (never argv); triggers a rolling restart of every function that declares it.");
                c.AddCommand<SecretsListCommand>("list").WithDescription("List secret names with last_set_at and in_use_by for an env. Never prints values.");
                c.AddCommand<SecretsDeleteCommand>("delete").WithDescription("Delete a secret from an env. Refused with 409 while a function still declares it.");
            });

            // `velbetec schema wire` turns the project's schema into the binary
            // structures the world protocol frames use.
            config.AddBranch("schema", c =>
            {
                c.SetDescription("Work with the project's data schema.");
                // The example runs "schema wire" with a language, a namespace and an output file,
                // each given as a flag followed by its value.
                c.AddCommand<SchemaWireCommand>("wire")
                    .WithDescription(
                        "Generate the binary world-protocol structures (C# or C++) from the " +
                        "environment's schema. Regenerate after every schema change.")
                    .WithExample("schema", "wire", "--lang", "cpp", "--namespace", "MyGame.Wire", "--out", "VelbeTecWire.h");
            });

            // Uses the same builder as "functions", so "fn deploy" and "functions deploy" run the
            // same command class.
            config.AddBranch("fn", c => ConfigureFunctionsBranch(c, "Alias for 'functions'."));

            // `velbetec image push` builds and pushes the image a game server's
            // machine pool runs.
            config.AddBranch("image", c =>
            {
                c.SetDescription("Build and push a game server's image for its machine pool.");
                // Only "push" sits under this branch; the roll and detach behaviour are options of
                // that command.
                c.AddCommand<ImagePushCommand>("push")
                    .WithDescription(
                        "Build the image for the pool's platform (linux/amd64), push it to the " +
                        "project's registry, verify it, and with --roll set the pool's version " +
                        "and wait until every server process runs it (--detach to return at " +
                        "once). Writes the Dockerfile itself for a C# game server that has none.");
            });

            config.AddBranch("rooms", c =>
            {
                c.SetDescription("Manage game-server room configuration.");
                // A branch nested two levels deep gives "rooms config get|set|delete". Using
                // CommandSettings as its settings type means the branch level takes no options of
                // its own.
                c.AddBranch<CommandSettings>("config", cfg =>
                {
                    cfg.SetDescription("Read or replace a function's room configuration (capacity, TTLs, max rooms).");
                    cfg.AddCommand<RoomConfigGetCommand>("get").WithDescription("Show a function's current room configuration.");
                    cfg.AddCommand<RoomConfigSetCommand>("set").WithDescription("Replace a function's whole room configuration.");
                    cfg.AddCommand<RoomConfigDeleteCommand>("delete").WithDescription("Delete a function's room configuration. Refused with 409 while any room is registered.");
                });
            });

            // The world map a game server serves; one per game server.
            config.AddBranch("world-map", c =>
            {
                c.SetDescription("Upload a world cut into chunks and see which server serves each chunk.");
                c.AddCommand<WorldMapListCommand>("list").WithDescription("List the env's world maps, one per game server that has one.");
                c.AddCommand<WorldMapPushCommand>("push").WithDescription("Upload a cut map for a game server; an unchanged cut keeps its revision.");
                c.AddCommand<WorldMapShowCommand>("show").WithDescription("Show the current cut and the state of each chunk's server.");
                c.AddCommand<WorldMapDeleteCommand>("delete").WithDescription("Delete the world map and close its servers' rooms.");
            });
        });

        return app;
    }

    /// <summary>
    /// Fills a functions branch with its commands and the nested "deploys" and "replicas" branches.
    /// Because it is called twice, a change here alters both "functions" and "fn".
    /// </summary>
    private static void ConfigureFunctionsBranch(IConfigurator<CommandSettings> c, string description)
    {
        c.SetDescription(description);
        c.AddCommand<FunctionsListCommand>("list").WithDescription("List provisioned functions.");
        // The description points to follow-up commands in other branches: rooms config set and
        // image push.
        c.AddCommand<FunctionsDeclareCommand>("declare")
            .WithDescription(
                "Declare a function with no artifact — a game_server declared this way is immediately " +
                "room-eligible with no build (PSV-2545) and takes no --runtime. Next for a process-per-room " +
                "server: `rooms config set`, `image push`, then the machine pool in the admin console. For a " +
                "multi-room server: `rooms config set` when the studio runs it, `image push` for a machine pool, " +
                "`deploy` only for a C# server on Cloud Run.");
        c.AddCommand<FunctionsDeployCommand>("deploy")
            .WithDescription("Bundle local source, upload to the platform, build + roll out the new version. No git commit needed.");
        c.AddCommand<FunctionsDeleteCommand>("delete")
            .WithDescription("Tear a function down: deletes the Cloud Run service and the platform record.");
        c.AddCommand<FunctionsLogsCommand>("logs")
            .WithDescription("Show recent log lines for a function.");
        c.AddCommand<FunctionsRedeployCommand>("redeploy")
            .WithDescription("Redeploy a function's current version.");
        c.AddCommand<FunctionsRollbackCommand>("rollback")
            .WithDescription("Roll a function back to a previous deploy.");
        c.AddCommand<FunctionsEnableCommand>("enable")
            .WithDescription("Enable a function so it serves traffic again.");
        c.AddCommand<FunctionsDisableCommand>("disable")
            .WithDescription("Disable a function; it stops serving traffic.");
        c.AddCommand<FunctionsScaleCommand>("scale")
            .WithDescription("Replace a function's scaling spec: --policy, --desired, --min, --max.");
        // Produces "fn deploys list" and "fn deploys get <id>". The get command's not-found hint
        // sends users back to the list command.
        c.AddBranch<CommandSettings>("deploys", d =>
        {
            d.SetDescription("Inspect deploy history: list past deploys, or look one up by id.");
            d.AddCommand<DeploysListCommand>("list")
                .WithDescription("List this env's deploy history, including archived ones eligible for `fn rollback --to`.");
            d.AddCommand<DeploysGetCommand>("get")
                .WithDescription(
                    "Show a deployment's phase, message and timings by id. Use it after " +
                    "`fn deploy --detach`, a timeout, or a lost connection.");
        });
        // The replicas branch has a default command as well as named children, so "fn replicas
        // <slug>" lists while "fn replicas restart" and "fn replicas stop" pick a child command.
        c.AddBranch<CommandSettings>("replicas", r =>
        {
            r.SetDescription(
                "List a function's running replicas (`fn replicas <slug>`), or act on one by id (`restart`/`stop`).");
            // A bare `fn replicas <slug>` runs the list.
            r.SetDefaultCommand<FunctionsReplicasCommand>();
            r.AddCommand<ReplicasRestartCommand>("restart")
                .WithDescription("Restart a replica.");
            r.AddCommand<ReplicasStopCommand>("stop")
                .WithDescription("Stop a replica.");
        });
    }
}
