/*
 * Sets a function's scaling spec in one call: policy, desired, minimum and maximum replica counts.
 * Validate demands every value and checks its range. That lets RunAsync unwrap the nullable
 * options with the null-forgiving operator after resolving the slug to a function Id. The reply's
 * current scaling spec is then printed, with null fields in JSON or question marks in the markup
 * line when the reply holds none.
 */
using System.ComponentModel;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;
using Spectre.Console.Cli;
using PlatformScaleDefaults = VelbeTec.Platform.Domain.Functions.PlatformScaleDefaults;

namespace VelbeTec.Platform.Cli.Commands;

public sealed class FunctionsScaleCommand : PlatformCommand<FunctionsScaleCommand.Settings>
{
    public sealed class Settings : GlobalSettings
    {
        // The policy names the CLI accepts.
        private static readonly HashSet<string> PolicyNames =
            new(PlatformScaleDefaults.Policies, StringComparer.Ordinal);

        [CommandArgument(0, "<SLUG>")]
        public string Slug { get; init; } = string.Empty;

        [CommandOption("--policy <POLICY>")]
        [Description("Scaling policy: manual | auto. The platform replaces the whole spec, so this is required.")]
        public string? Policy { get; init; }

        [CommandOption("--desired <N>")]
        [Description("Replicas to run under the manual policy. Effective only when --policy manual; still required and persisted under auto so a later flip back to manual reuses it. >= 0.")]
        public int? Desired { get; init; }

        [CommandOption("--min <N>")]
        [Description("Lower replica bound. >= 0.")]
        public int? Min { get; init; }

        [CommandOption("--max <N>")]
        [Description("Upper replica bound. >= 1.")]
        public int? Max { get; init; }

        [CommandOption("--env <ENV>")]
        public string? Env { get; init; }

        public override ValidationResult Validate()
        {
            if (string.IsNullOrWhiteSpace(Slug)) return ValidationResult.Error("a function slug is required");

            if (string.IsNullOrWhiteSpace(Policy))
                return ValidationResult.Error("--policy is required (manual | auto): the platform replaces the whole scaling spec");
            // The set is built from PlatformScaleDefaults.Policies with ordinal comparison, so
            // matching is case-sensitive and "Manual" or "AUTO" fail here.
            if (!PolicyNames.Contains(Policy))
                return ValidationResult.Error("--policy must be one of: manual, auto");

            // All three bounds are required.
            if (Desired is null) return ValidationResult.Error("--desired <N> is required");
            if (Min is null) return ValidationResult.Error("--min <N> is required");
            if (Max is null) return ValidationResult.Error("--max <N> is required");

            // Null checks come before these range checks because a null would not match a pattern
            // such as is < 0 and would slip through.
            if (Desired is < 0) return ValidationResult.Error("--desired must be >= 0");
            if (Min is < 0) return ValidationResult.Error("--min must be >= 0");
            if (Max is < 1) return ValidationResult.Error("--max must be >= 1");
            // With both values non-null this is a plain int comparison: --min 3 --max 2 fails,
            // while --min 2 --max 2 passes. Desired is not compared with Min or Max, so --desired
            // 10 --min 0 --max 3 passes validation.
            if (Min > Max) return ValidationResult.Error("--min cannot exceed --max");
            return ValidationResult.Success();
        }
    }

    protected override async Task<int> RunAsync(CommandContext context, Settings s, CancellationToken ct)
    {
        var env = ResolveEnv(s.Env);
        var client = CreateClient();
        var fn = await client.ResolveFunctionAsync(s.Slug, env, ct);

        // The ! operators rely on Validate having rejected any null option, and all four values go
        // to the platform in a single call.
        var ops = await client.ScaleFunctionAsync(fn.Id, env, s.Policy!, s.Desired!.Value, s.Min!.Value, s.Max!.Value, ct);

        if (JsonMode)
        {
            CliOutput.WriteJson(new
            {
                slug = s.Slug,
                policy = ops.ScalingCurrent?.Policy,
                desired = ops.ScalingCurrent?.DesiredReplicas,
                min = ops.ScalingCurrent?.MinReplicas,
                max = ops.ScalingCurrent?.MaxReplicas,
            });
            return ExitCodes.Success;
        }
        // When ScalingCurrent is null, the null-conditional makes each ToString() result null, so
        // every field falls back to "?".
        CliOutput.MarkupLine(
            $"[green]✓[/] scaled [bold]{Markup.Escape(s.Slug)}[/] " +
            $"→ policy={Markup.Escape(ops.ScalingCurrent?.Policy ?? "?")} " +
            $"desired={ops.ScalingCurrent?.DesiredReplicas.ToString() ?? "?"} " +
            $"min={ops.ScalingCurrent?.MinReplicas.ToString() ?? "?"} max={ops.ScalingCurrent?.MaxReplicas.ToString() ?? "?"}");
        return ExitCodes.Success;
    }
}
