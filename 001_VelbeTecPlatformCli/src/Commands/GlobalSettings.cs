/*
 * Settings base that every command here derives from, adding the --json switch that selects
 * machine-readable output.
 */
using System.ComponentModel;
using Spectre.Console.Cli;

namespace VelbeTec.Platform.Cli.Commands;

public abstract class GlobalSettings : CommandSettings
{
    [CommandOption("--json")]
    [Description("Machine-readable output: the result as one JSON object (an array for list commands) on stdout, errors as {\"error\":{...}} on stderr. Suppresses tables, spinners and prompts.")]
    public bool Json { get; init; }
}
